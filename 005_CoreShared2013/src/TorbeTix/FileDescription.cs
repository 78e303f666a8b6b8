/*
 * Groups a local file path with its name on the server and its content type.
 */
namespace CoreShared2013.TorbeTix
{

    public struct FileDescription
    {
        public string FilePath;
        public string FileNameAtServer;
        public string ContentType;
    }
}

/*
 * String keys naming permissions to move, copy and view metadata.
 */
namespace CoreShared2013
{
    public class VerbFlags
    {
        public const string CanMove = "canMove";
        public const string CanCopy = "canCopy";
        public const string CanViewMetadata = "canViewMetadata";
    }
}

/*
 * COM-visible object that sends the mail items selected in the active Outlook explorer to a
 * caller-supplied callback. LoadSelectedMessagesAsync saves each MailItem to a temporary file and
 * reads it back through ReadFileFromFS. It deletes the file, then calls the callback with the
 * subject plus ".msg" and the content as Base64. Non-mail items are skipped. After the loop the
 * callback is called once more with "---end---" and null, which marks the end.
 */
#region

using System;
using System.IO;
using System.Net.Mime;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using CoreShared2013;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools;
using Microsoft.Office.Tools.Outlook;
using Newtonsoft.Json;
using Exception = System.Exception;
using Task = System.Threading.Tasks.Task;

#endregion

namespace CoreOutlook
{
    [ComVisible(true)]
    public class ScriptObjectForWebBrowser
    {
        public async void LoadSelectedMessagesAsync(object callback)
        {
            Microsoft.Office.Interop.Outlook.Selection olkSel = ThisAddIn.OutlookApplication.ActiveExplorer().Selection;
            // Dynamic, so the callback is invoked by late binding with two arguments per call.
            dynamic snd = callback;
            foreach (var item in olkSel)
            {
                if (item is MailItem)
                {
                    MailItem msg = item as MailItem;

                    // GetTempFileName creates an empty file, which SaveAs then overwrites.
                    string path = Path.GetTempFileName();
                    byte[] buff;
                    try
                    {
                        msg.SaveAs(path);
                        buff = await ReadFileFromFS(path);
                    }
                    finally
                    {
                        // Deleted right after reading, or when saving or reading fails.
                        File.Delete(path);
                    }

                    string base64 = Convert.ToBase64String(buff);
                    // Two messages with the same subject produce the same name.
                    snd(msg.Subject + ".msg", base64);
                }
                
                
            }
            snd("---end---", null);
        }

        /// <summary>
        /// Copies the file into a MemoryStream in 1024-byte chunks, then copies that into an array
        /// sized to the stream's length.
        /// </summary>
        public async Task<byte[]> ReadFileFromFS(string filePath)
        {
            byte[] buff = null;
            if (filePath != null && filePath.Length == 0)
                throw new Exception("Cannot open file:" + filePath);

            MemoryStream memoryStream = new MemoryStream();
            FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
            if (stream == null)
                throw new Exception("Cannot open file:" + filePath);

            // A 3000-byte file takes reads of 1024, 1024 and 952 bytes; a fourth read returns 0
            // and ends the loop.
            byte[] readBuffer = new byte[1024];
            int readLength;

            while ((readLength = await stream.ReadAsync(readBuffer, 0, readBuffer.Length)) != 0)
            {
                memoryStream.Write(readBuffer, 0, readLength);
            }
            long size = stream.Length;
            stream.Close();

            buff = new byte[memoryStream.Length];
            memoryStream.Position = 0;
            // Rewinding to position 0 first is needed; otherwise Read would start at the end and
            // copy nothing.
            memoryStream.Read(buff, 0, (Int32)size);
            memoryStream.Close();

            return buff;
        }
    }
}

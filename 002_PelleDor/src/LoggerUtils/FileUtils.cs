/*
 * Thin static wrappers over System.IO that the logger uses to check, create, size, write and
 * delete its file. ReadFile and WriteFile swallow every exception, so a failed read returns null
 * and a failed write is silently lost.
 */
using System;
using System.IO;
using System.Text;


namespace PelleDor.LoggerUtils
{
    class FileUtils
    {
        public static bool FileExists(String filePath)
        {
            return File.Exists(filePath);
        }

        public static String ReadFile(string filePath)
        {
            string ret = null;
            try
            {
                FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                int length = (int)fs.Length;
                byte[] bytes = new byte[length];
                fs.Read(bytes, 0, length);
                ret = Encoding.Default.GetString(bytes);
                fs.Close();
                fs.Dispose();
            }
            catch (Exception)
            {
            }

            return ret;
        }

        public static void WriteFile(string filePath, string content, FileMode fileMode)
        {
            try
            {
                // FileShare.ReadWrite lets other readers and writers keep the file open while a
                // line is written.
                FileStream fs = new FileStream(filePath, fileMode, FileAccess.Write, FileShare.ReadWrite);
                byte[] bytes = Encoding.Default.GetBytes(content);
                fs.Write(bytes, 0, bytes.Length);
                fs.Close();
                fs.Dispose();
            }
            catch (Exception)
            {

            }
        }

        public static void DeleteFile(string filePath)
        {
            if (FileExists(filePath))
            {
                File.Delete(filePath);
            }
        }

        public static int GetFileSizeBytes(string filePath)
        {
            FileInfo fileInfo = new FileInfo(filePath);
            // FileInfo.Length throws FileNotFoundException when the file is missing, and the int
            // cast assumes the file is under 2 GiB.
            return (int)fileInfo.Length;
        }

        public static void CreateFile(string filePath)
        {
            // Closing the returned stream at once releases the handle, so later opens of the same
            // file are not blocked.
            File.Create(filePath).Close();
        }
    }
}

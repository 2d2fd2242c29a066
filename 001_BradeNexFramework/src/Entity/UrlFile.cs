/*
 * Holds a local file path together with whether it existed at construction, the time of the last
 * request and the file size, which is read lazily. Seconds reports how long ago LastTime was.
 */
using BradeNex.Framework.Util;
using System;
using System.IO;

namespace BradeNex.Framework.Entity
{
    public class UrlFile
    {
        public bool Valid = false;
        public UrlFile(string localFile)
        {
            // Valid becomes true only when the file exists at construction. Otherwise LocalFile
            // stays empty.
            if(File.Exists(localFile))
            {
                LocalFile = localFile;
                Valid = true;
            }
        }

        private string _localFile = "";
        /// <summary>
        /// 本地文件的完整路径
        /// </summary>
        public string LocalFile
        {
            get { return _localFile; }
            // Changing the path resets the cached size, so Size reads the new file.
            set { _localFile = value; _size = 0; }
        }

        private DateTime _lastTime = DateTime.MinValue;
        /// <summary>
        /// 最后请求时间
        /// </summary>
        public DateTime LastTime
        {
            get { return _lastTime; }
            set { _lastTime = value; }
        }

        public long Seconds 
        { 
            // Whole seconds since LastTime, with Convert.ToInt64 rounding to the nearest integer.
            // With the default MinValue the result is a very large number.
            get { return Convert.ToInt64( (DateTime.Now - LastTime).TotalSeconds ); } 
        }

        private long _size = 0;
        /// <summary>
        /// 本地文件的大小
        /// </summary>
        public long Size
        {
            get
            {
                // Zero also means "not yet read", so an empty or missing file is checked again on
                // every access.
                if (_size == 0)
                {
                    if (UtilString.NotEmpty(LocalFile))
                    {
                        if (File.Exists(LocalFile))
                        {
                            FileInfo f = new FileInfo(LocalFile);
                            _size = f.Length;
                        }
                    }
                }
                return _size;
            }
        }
    }
}

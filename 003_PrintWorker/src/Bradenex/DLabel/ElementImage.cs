/*
 * Resolves an image element's source to a drawable image. The URL from the parsed JSON maps to a
 * local file named by its MD5 hash, which is downloaded if absent and then decoded from an
 * in-memory copy and cached. Setting Url drops the cached image so the next read loads the new
 * source; an exception while loading yields a 1×1 placeholder and a log entry.
 */
using System;
using System.IO;
using BradeNex.Framework.Misc;
using BradeNex.Framework.Util;
using PrintWorker;
using PrintWorker.Config;
using Image = System.Drawing.Image;

namespace Bradenex.DLabel
{
    public class ElementImage
    {
        public HashMap mapImage;
        private string _url;
        private string _deformation;
        private Image _image;

        public ElementImage(string elementImageString)
        {
            Init(elementImageString);
        }

        private void Init(string elementImageString)
        {
            try
            {
                mapImage = UtilJson.DeserializeToHashMap(elementImageString);
            }
            catch (Exception ex)
            {
                UtilMessage.ShowError(ex);
            }
        }

        public string Url
        {
            get
            {
                if (_url == null)
                    _url = mapImage.GetString("url");
                return _url;
            }
            set
            {
                _url = value;
                // Clearing the cache is what makes a new URL take effect; otherwise the old image
                // would keep being returned.
                _image = null;
            }
        }

        public string Deformation
        {
            get
            {
                if (_deformation == null)
                    _deformation = mapImage.GetString("deformation");
                return _deformation;
            }
        }

        public Image Image
        {
            get
            {
                if (_image == null)
                {
                    try
                    {
                        if (!Url.Equals(""))
                        {
                            string imageUrl = Url;
                            string fileName;

                            string extName = UtilFile.GetExtName(imageUrl);
                            // Hashing the URL gives one stable file name per source, so a repeated
                            // URL reuses the downloaded file instead of fetching it again.
                            fileName = UtilSecurity.MD5(imageUrl) + extName;
                            //图片的保存路径
                            string imgPath = UtilFile.Combine(ProjectConfig.LabelImagePath, fileName);

                            //若图片本地路径不存在则下载
                            if (!(File.Exists(imgPath)))
                            {
                                UtilUrl.DownloadFile(imageUrl, imgPath);
                            }

                            if (!File.Exists(imgPath))
                                return Image.FromStream(null);

                            // The file is copied into memory before decoding and closed right after, so the
                            // cached image no longer holds the file open.
                            Stream imageStream = File.Open(imgPath, FileMode.Open);
                            MemoryStream memoryStream = new MemoryStream();
                            imageStream.CopyTo(memoryStream);
                            imageStream.Close();
                            // CopyTo leaves the position at the end, so it is rewound before
                            // decoding.
                            memoryStream.Position = 0;
                            _image = Image.FromStream(memoryStream);
                        }
                        else
                        {
                            // An empty URL yields a 1×1 bitmap rather than null, so drawing code
                            // still receives an image.
                            _image = new System.Drawing.Bitmap(1, 1);
                        }
                    }
                    catch (Exception ex)
                    {
                        _image = new System.Drawing.Bitmap(1, 1);
                        Log.Error(ex);
                    }
                }

                return _image;
            }
        }
    }
}

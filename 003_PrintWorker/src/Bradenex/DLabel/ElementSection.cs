/*
 * Wraps one label element section given as JSON. The text is parsed once into mapImage, and the
 * url and deformation entries are read from it on first use and then cached. The Image getter maps
 * the url to a local file under the label image folder, named by the MD5 of the url plus its
 * extension part, and downloads only when that file is absent before decoding and keeping the
 * image. Assigning Url clears the cached image, so the next read loads from the new address. An
 * empty url gives a 1x1 bitmap, and so does any failure while loading, which is also logged.
 */
using System;
using System.IO;
using System.Drawing;
using System.Text.Json;

using BradeNex.Framework.Misc;
using BradeNex.Framework.Util;
using PrintWorker.Config;

namespace Bradenex.DLabel
{
    public class ElementSection
    {
        /// <summary>
        /// Parsed JSON of the section; it stays unassigned when parsing fails, because the error is
        /// only shown.
        /// </summary>
        public HashMap mapImage;
        private string _url;
        private string _deformation;
        private Image _image; //还没有下载的时候是null

        public ElementSection(string elementSectionString)
        {
            Init(elementSectionString);
        }
        private void Init(string elementImageString)
        {
            try
            {
                mapImage = UtilJson.DeserializeToHashMap(elementImageString);
            }
            catch (Exception e)
            {
                UtilMessage.ShowError(e);
            }

        }
        public string Url
        {
            get
            {
                // A missing key caches "" rather than null, so the map is read only once.
                if (_url == null)
                {
                    _url = mapImage.GetString("url", "");
                }
                return _url;
            }
            set { _url = value; _image = null; }
        }

        public string Deformation
        {
            get
            {
                if (_deformation == null)
                {
                    _deformation = mapImage.GetString("deformation", "");
                }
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
                            string url = Url;
                            string fileName;
                            string extName = UtilFile.GetExtName(url);
                            // The same url always yields the same file name, so a file downloaded
                            // once is reused by later instances.
                            fileName = UtilSecurity.MD5(url) + extName;
                            string fileFullName = UtilFile.Combine(
                                ProjectConfig.LabelImagePath,
                                fileName
                            );
                            if (!File.Exists(fileFullName))
                            {
                                UtilUrl.DownloadFile(url, fileFullName);
                            }
                            if (!File.Exists(fileFullName))
                            {
                                return Image.FromStream(null);
                            }
                            // Reading all bytes first means no file handle stays open for the
                            // image's lifetime.
                            _image = Image.FromStream(new MemoryStream(File.ReadAllBytes(fileFullName)));
                        }
                        else
                        {
                            _image = new Bitmap(1, 1);
                        }
                    }
                    catch (Exception e)
                    {
                        _image = new Bitmap(1, 1);
                        Log.Error(e);
                    }
                }
                return _image;
            }
        }

    }
}

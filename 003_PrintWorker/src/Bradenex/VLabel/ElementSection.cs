/*
 * Describes one label image section parsed from a JSON object. Url and Deformation are read from
 * the map on first access, and Image turns the Url into a GDI+ Image. The image file is kept under
 * ProjectConfig.LabelImagePath, named by the MD5 of the url plus its extension, and is downloaded
 * only when that file is missing. Setting Url clears the cached Image, so the next read loads the
 * new one.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text.Json;
using BradeNex.Framework.Misc;
using BradeNex.Framework.Util;
using Dalreza.Config;
using PrintWorker.Config;
using PrintWorker.VLabel;

namespace Bradenex.VLabel
{
    public class ElementSection
    {
        public HashMap mapImage;

        public ElementSection(String elementSectionString)
        {
            this.Init(elementSectionString);
        }

        /// <summary>
        /// On a parse error, the error is shown and mapImage stays null; the constructor still
        /// returns.
        /// </summary>
        private void Init(String elementImageString)
        {
            try
            {
                mapImage = UtilJson.DeserializeToHashMap(elementImageString);
            }
            catch (Exception exception)
            {
                UtilMessage.ShowError(exception);
            }
        }



        private String _url = null;
        public String Url
        {
            get
            {
                if (_url == null)
                {
                    _url = mapImage.GetString("url", "");
                }
                return _url;
            }
            // Assigning null makes the getter fall back to the map's "url" on its next read.
            set
            {
                _url = value;
                _image = null;
            }
        }


        private string _deformation = null;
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

        private Image _image = null;
        public Image Image
        {
            get
            {
                if (_image == null)
                {
                    try
                    {
                        // An empty url yields a 1×1 bitmap instead of a real image, as does any
                        // exception below, which is also logged.
                        if (!Url.Equals(""))
                        {
                            String url = Url;
                            String fileName;
                            String path;
                            var extName = UtilFile.GetExtName(url);
                            // The same url always maps to the same file name, so every section
                            // pointing at it shares one download.
                            fileName = UtilSecurity.MD5(url) + extName;
                            path = UtilFile.Combine(ProjectConfig.LabelImagePath, fileName);
                            if (!File.Exists(path))
                            {
                                UtilUrl.DownloadFile(url, path);
                            }

                            if (!File.Exists(path))
                            {
                                return Image.FromStream(null);
                            }
                            // Decoding from a MemoryStream over the file's bytes leaves no file
                            // handle open for the Image's lifetime.
                            _image = Image.FromStream(new MemoryStream(File.ReadAllBytes(path)));
                        }
                        else
                        {
                            _image = new Bitmap(1, 1);
                        }
                    }
                    catch (Exception ex)
                    {
                        _image = new Bitmap(1, 1);
                        Log.Error(ex);
                    }
                }
                return _image;
            }
        }
    }
}

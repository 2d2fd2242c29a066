/*
 名称:头部信息
 */
using System;
using BradeNex.Framework.Misc;
using BradeNex.Framework.Util;
using PrintWorker;

namespace Bradenex.DLabel
{
    /// <summary>
    /// Parses the head part of an element: its name, element type and barcode settings, each read
    /// from the map on first access and cached.
    /// </summary>
    public class ElementHead
    {
        private readonly int MF;
        private HashMap mapHead;
        private string _name;
        private string _elementType;
        private string _barcodeType;
        private string _codeSet;
        private string _characterSet = null;
        private float _minUnitWidth = -1f;
        /// <summary>
        /// Boolean caches are tri-state: -1 means unread, 0 false and 1 true.
        /// </summary>
        private int _pureBarcode = -1;
        private int _gs1 = -1;
        private int _barcode2D = -1;
        private int _meet = -1;

        public ElementHead(string elementHeadString, int mf = 1)
        {
            MF = mf;
            Init(elementHeadString);
        }

        private void Init(string elementHeadString)
        {
            try
            {
                // On a parse failure the error is shown and mapHead stays null, and every property
                // then dereferences that null map.
                mapHead = UtilJson.DeserializeToHashMap(elementHeadString);
            }
            catch (Exception ex)
            { 
                UtilMessage.ShowError(ex);
            }
        }

        public string Name
        {
            get
            {
                if (_name == null)
                    _name = mapHead.GetString("name");
                return _name;
            }
        }

        public string ElementType
        {
            get
            {
                // BradenexLabelElement compares this value against text and image to decide which
                // other parts to parse.
                if (_elementType == null)
                    _elementType = mapHead.GetString("elementType");
                return _elementType;
            }
        }

        public string BarcodeType
        {
            get
            {
                if (_barcodeType == null)
                    _barcodeType = mapHead.GetString("barcodeType");
                return _barcodeType;
            }
        }

        public string CodeSet
        {
            get
            {
                if (_codeSet == null)
                    _codeSet = mapHead.GetString("codeSet");
                return _codeSet;
            }
        }

        public string CharacterSet
        {
            get
            {
                if (_characterSet == null)
                {
                    _characterSet = mapHead.GetString("characterSet");
                }
                return _characterSet;
            }
        }

        public float MinUnitWidth
        {
            get
            {
                if (_minUnitWidth == -1f)//像素基本点
                    _minUnitWidth = mapHead.GetFloat("minUnitWidth");
                return _minUnitWidth;
            }
        }

        public bool IsPureBarcode
        {
            get
            {
                if (_pureBarcode == -1)
                    _pureBarcode = mapHead.GetBool("pureBarcode") ? 1 : 0;
                return _pureBarcode == 1;
            }
        }

        public bool IsGS1
        {
            get
            {
                if (_gs1 == -1)
                    _gs1 = mapHead.GetBool("gs1") ? 1 : 0;
                return _gs1 == 1;
            }
        }

        public bool IsBarcode1D
        {
            // Any type outside the four 2D names counts as 1D, including an empty barcode type.
            get { return !IsBarcode2D; }
        }

        public bool IsBarcode2D
        {
            get
            {
                // Only a match sets the cache to 1; otherwise it stays -1 and the four comparisons
                // run again on each access. QR_CODE_EX counts as 2D alongside QR_CODE, DATA_MATRIX
                // and PDF_417.
                if (_barcode2D == -1)
                    if (UtilString.Equals(BarcodeType, "QR_CODE")
                        || UtilString.Equals(BarcodeType, "QR_CODE_EX")
                        || UtilString.Equals(BarcodeType, "DATA_MATRIX")
                        || UtilString.Equals(BarcodeType, "PDF_417")
                    )
                    {
                        _barcode2D = 1;
                    }
                return _barcode2D == 1;
            }
        }

        public bool Meet
        {
            get
            {
                // Read from the meet key and cached like the other flags.
                if (_meet == -1)
                    _meet = mapHead.GetBool("meet") ? 1 : 0;
                return _meet == 1;
            }
        }
    }
}

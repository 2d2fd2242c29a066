/*
 * Parses a label element's header JSON once into a HashMap. Each field (name, value, scan value,
 * their reference flags, element type and grid id) is served through a lazily cached property.
 * Value and Scan fall back to each other when their own key is empty. On their first read they can
 * also pad the text with ITF14.Makeup when BarcodeType is "ITF_14". Because the results are
 * cached, BarcodeType must be assigned before Value or Scan is first read for that padding to
 * apply.
 */
using Dalreza.BradenexBarcode;
using BradeNex.Framework.Misc;
using BradeNex.Framework.Util;

using System;

namespace Bradenex.VLabel
{
    public class ElementHead
    {
        private readonly int MF;

        private HashMap mapHead;

        /// <summary>
        /// Public field that the Value and Scan getters compare with "ITF_14". It is not filled
        /// from the JSON here.
        /// </summary>
        public string BarcodeType;
        private string _gridId;
        private string _name;
        private string _elementType;
        /// <summary>
        /// Public backing fields. Writing them directly skips the lazy read, the fallback and the
        /// ITF-14 handling in the getters.
        /// </summary>
        public string _value;
        public string _valueRef;
        public string _scan;
        public string _scanRef;

        public ElementHead(string elementHeadString, int mf = 1)
        {
            MF = mf;
            Init(elementHeadString);
        }

        private void Init(string elementHeadString)
        {
            try
            {
                // {"name":"", "value":"", "valueRef":"", "scan":"", "scanRef":"", "elementType":"", "gridId": ""}
                mapHead = UtilJson.DeserializeToHashMap(elementHeadString);
            }
            catch (Exception ex)
            {
                // The error is shown, not rethrown, so construction still completes.
                UtilMessage.ShowError(ex);
            }
        }

        /// <summary>
        /// 网格id用于存储打印机信息，后期增加网格权限（可编辑或者可见）
        /// </summary>
        public string GridId
        {
            get
            {
                if (_gridId == null)
                {
                    _gridId = mapHead.GetString("gridId", "");
                }
                return _gridId;
            }
        }

        /// <summary>
        /// 属性名
        /// </summary>
        public string Name
        {
            get
            {
                if (_name == null)
                {
                    _name = mapHead.GetString("name", "");
                }
                return _name;
            }
        }

        /// <summary>
        /// 称为类型（icon、文本、数值、条码）
        /// </summary>
        public string ElementType
        {
            get
            {
                if (_elementType == null)
                {
                    _elementType = mapHead.GetString("elementType", "");
                }
                return _elementType;
            }
        }

        /// <summary>
        /// 属性值
        /// </summary>
        public string Value
        {
            get
            {
                // 处理为空的情况
                bool bNeedMakeupITF14 = false;
                // The flag is set only on the first read, while the field is still null.
                if (_value == null) {
                    bNeedMakeupITF14 = true;
                    _value = mapHead.GetString("value", "");
                }
                if (_value.Equals("")) {
                    // An empty "value" takes the "scan" entry instead. This fallback runs again on
                    // any later read while the cached value is empty, but without padding.
                    _value = mapHead.GetString("scan", "");
                } else {
                    // A non-empty "value" clears the flag, so the undefined check and the padding
                    // below apply only to text taken from "scan" on the first read. Example:
                    // {"value":"","scan":"123"} with BarcodeType "ITF_14" yields
                    // ITF14.Makeup("123"), while {"value":"123"} yields "123" unchanged.
                    bNeedMakeupITF14 = false;
                }

                if (bNeedMakeupITF14)
                {
                    // 处理为undefined的情况
                    if (_value.Equals("undefined"))
                    {
                        Log.Error("要web端找出undefined的原因");
                        // The literal text "undefined" is logged and replaced by an empty string,
                        // which is cached and returned.
                        _value = "";
                        return _value;
                    }
                    
                    // ITF14编码需要补足内容
                    if(UtilString.Equals(BarcodeType, "ITF_14"))
                    {
                        _value = ITF14.Makeup(_value);
                    }
                }
                return _value;
            }
            set
            {
                // A non-empty value set here is returned as it is. An empty one makes later reads
                // fall back to "scan" without padding.
                _value = value;
            }
        }

        /// <summary>
        /// 属性值是否需要从uri来获取
        /// </summary>
        public string ValueRef
        {
            get
            {
                if (_valueRef == null)
                {
                    _valueRef = mapHead.GetString("valueRef", "");
                }
                return _valueRef;
            }
        }

        /// <summary>
        /// 属性扫码值
        /// </summary>
        public string Scan
        {
            get
            {
                // 处理为空的情况
                bool bNeedMakeupITF14 = false;
                if (_scan == null)
                {
                    // Unlike Value, the flag is not cleared when "scan" is non-empty. On the first
                    // read, padding therefore applies whether the text came from "scan" or from
                    // "value".
                    bNeedMakeupITF14 = true;
                    _scan = mapHead.GetString("scan", "");
                }
                if (_scan.Equals(""))
                {
                    // Example: {"scan":"","value":"987"} returns "987", padded on that first read
                    // when BarcodeType is "ITF_14".
                    _scan = mapHead.GetString("value", "");
                }

                if(bNeedMakeupITF14)
                {
                    // ITF14编码需要补足内容
                    if (UtilString.Equals(BarcodeType, "ITF_14"))
                    {
                        _scan = ITF14.Makeup(_scan);
                    }
                }
                return _scan;
            }
        }
        /// <summary>
        /// 属性扫码值是否需要从uri来获取
        /// </summary>
        public string ScanRef
        {
            get
            {
                if (_scanRef == null)
                {
                    _scanRef = mapHead.GetString("scanRef", "");
                }
                return _scanRef;
            }
        }
    }
}

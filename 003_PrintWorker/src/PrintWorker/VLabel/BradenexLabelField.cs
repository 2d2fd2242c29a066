/*
 * Holds one label field's name, type and raw value, and derives a display string from them on
 * first read of FormattedValue. A date-typed field whose value matches one of the accepted layouts
 * is reformatted with Rule_Date_Format, and every other value passes through unchanged. The result
 * is cached, so later changes to Value, Type or Rule_Date_Format are not seen until FormattedValue
 * is set back to null.
 */
using System;
using System.Globalization;
using BradeNex.Framework.Util;

namespace PrintWorker.VLabel
{
    public class BradenexLabelField
    {
        public string Name { get; set; }

        private string _type;
        public string Type
        {
            get
            {
                // An empty type is replaced by "string" and stored, so every later read, including
                // the date check in FormattedValue, sees "string".
                if (UtilString.IsEmpty(_type))
                {
                    _type = "string";
                }
                return _type;
            }
            set { _type = value; }
        }

        private string _value;
        public string Value
        {
            get
            {
                return _value;
            }
            set { _value = value; }
        }

        /// <summary>
        /// Only these two exact layouts let a date field be reformatted. Any other shape keeps the
        /// raw value.
        /// </summary>
        private static string[] VALID_DATE_FORMATS = { "yyyy-MM-dd", "yyyy-MM-dd HH:mm:ss" };

        public string Rule_Date_Format { get; set; }

        private string _formattedValue;
        public string FormattedValue
        {
            get
            {
                if( _formattedValue == null )
                {
                    // 文字列整形無し or 非対応のtypeは、そのままの値を返す
                    _formattedValue = _value;

                    // 日付であれば、整形する
                    if( UtilString.Equals( Type, "date" ) )
                    {
                        // 整形ルールがあり、有効な日付値なら整形
                        if( UtilString.NotEmpty( Rule_Date_Format ) )
                        {
                            // TryParseExact only checks the layout with the invariant culture. The
                            // conversion itself is done by Convert.ToDateTime, and the result is
                            // rendered with the rule string, so a "yyyy-MM-dd HH:mm:ss" value with
                            // rule "yyyy/MM/dd" loses its time part.
                            if( DateTime.TryParseExact( _value, VALID_DATE_FORMATS, CultureInfo.InvariantCulture, DateTimeStyles.None, out _ ) )
                            {
                                _formattedValue = Convert.ToDateTime( _value ).ToString( Rule_Date_Format );
                            }
                        }
                    }
                }
                return _formattedValue;
            }
            set
            {
                _formattedValue = value;
            }
        }
    }
}

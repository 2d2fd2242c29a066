/*
 * Holds one table element's settings, parsed from JSON into a HashMap by the constructor, and
 * exposes them as lazily cached properties. Lengths (line width, row heights, column widths) are
 * multiplied by the magnification factor MF given at construction, while the row and column counts
 * and the merge entries are not. Rows, Columns and Combinations build their arrays once, on first
 * read. ForeColor converts the hex string to a Color and can be overridden through its setter.
 */
using System;
using BradeNex.Framework.Util;
using BradeNex.Framework.Misc;
using System.Collections;
using System.Drawing;

namespace Bradenex.VLabel
{
    /// <summary>
    /// 表格标签元素类
    /// </summary> 
    public class ElementGrid
    {
        /// <summary>
        /// Multiplier applied to every length this class reads; it defaults to 1.
        /// </summary>
        private readonly int MF;  // 放大系数（mf mean magnification factor）

        private HashMap mapLine; // 线条属性映射表
        
        private float _width;  // 线宽

        private int _rowCount;  // 行数

        private int _colCount;  // 列数

        private float[] _rows;  // 行高度

        private float[] _columns;  // 列宽度

        private int[][] _combinations;  // 合并单元格组合

        private String _foreColorHex;  // 前景色十六进制字符串（格式：#RRGGBB）

        private Color _foreColor;  // 前景色（转换为.NET Color对象）

        /// <summary>
        /// 初始化表格元素对象
        /// 解析JSON格式的表格配置字符串并初始化线条属性
        /// </summary>
        /// <param name="elementGridString">表格的JSON配置字符串</param>
        /// <param name="mf">放大系数，测试或调试时传1</param>
        public ElementGrid(String elementGridString, int mf = 1)
        {
            this.MF = mf;

            this.Init(elementGridString);
        }

        /// <summary>
        /// 初始化线条属性
        /// 将JSON字符串反序列化为HashMap，便于动态访问属性
        /// </summary>
        /// <param name="elementGridString">线条配置的JSON字符串</param>
        private void Init(String elementGridString)
        {
            try
            {
                // On failure the error is shown and swallowed; mapLine stays null and any later
                // property read throws NullReferenceException.
                this.mapLine = UtilJson.DeserializeToHashMap(elementGridString);
            }
            catch (Exception ex)
            {
                UtilMessage.ShowError(ex);
            }
        }

        /// <summary>
        /// 获取线宽
        /// 线条宽度（单位通过mf系数换算，用于绘制时的粗细控制）
        /// </summary>
        public float Width  
        {
            get
            {
                // 0 is the unread marker, so a configured width of 0 is re-read on each get.
                // Example: width 0.5 with MF 4 gives 2.
                if (this._width == 0)
                {
                    this._width = this.mapLine.GetFloat("width", 0) * this.MF; 
                }

                return this._width;
            }
        }

        /// <summary>
        /// 获取行数
        /// 表格的行数，用于计算单元格数量和布局
        /// </summary>
        public int RowCount
        {
            get
            {
                // A configured 0 is likewise re-read on every call, since 0 is also the unread
                // marker.
                if (this._rowCount == 0)
                {
                    this._rowCount = this.mapLine.GetInt("rowCount", 0);
                }

                return this._rowCount;
            }
        }

        /// <summary>
        /// 获取列数
        /// 表格的列数，用于计算单元格数量和横向布局
        /// </summary>
        public int ColCount
        {
            get
            {
                if (this._colCount == 0)
                {
                    this._colCount = this.mapLine.GetInt("colCount", 0);
                }

                return this._colCount;
            }
        }

        /// <summary>
        /// 获取行高度数组
        /// 各行的高度数值数组，通过mf系数按需放大
        /// </summary>
        public float[] Rows
        {
            get
            {
                if (_rows == null)
                {
                    // Each entry is stringified and converted to float, then scaled. For example,
                    // [10, 12.5] with MF 2 becomes [20, 25].
                    var list = this.mapLine.GetArrayList("rows");
                    this._rows = new float[list.Count];
                    for (int i = 0; i < list.Count; i++)
                    {
                        _rows[i] = Convert.ToSingle(list[i].ToString()) * this.MF;
                    }
                }
                return _rows;
            }
        }

        /// <summary>
        /// 获取列宽度数组
        /// 各列的宽度数值数组，通过mf系数按需放大
        /// </summary>
        public float[] Columns
        {
            get
            {
                if (this._columns == null)
                {
                    // Same conversion and scaling as Rows, from the columns key.
                    var list = this.mapLine.GetArrayList("columns");
                    this._columns = new float[list.Count];
                    for (int i = 0; i < list.Count; i++)
                    {
                        _columns[i] = Convert.ToSingle(list[i].ToString()) * this.MF;
                    }
                }
                return _columns;
            }
        }

        /// <summary>
        /// 获取合并单元格组合
        /// 单元格合并规则数组，每项4个整数
        /// 用于实现表格内的单元格合并功能
        /// </summary>
        public int[][] Combinations
        {
            get
            {
                if (this._combinations == null)
                {
                    ArrayList list = this.mapLine.GetArrayList("combinations");

                    // One inner array per entry; an empty list gives a zero-length outer array.
                    this._combinations = new int[list.Count][];

                    ArrayList combination;

                    for (int i = 0; i < list.Count; i++)
                    {
                        this._combinations[i] = new int[4];
                        // Each entry's string form is parsed as a JSON array. Only its first four
                        // numbers are kept, and an entry with fewer than four throws
                        // ArgumentOutOfRangeException.
                        combination = UtilJson.DeserializeToArrayList(list[i].ToString());
                        this._combinations[i][0] = Convert.ToInt32(combination[0].ToString());
                        this._combinations[i][1] = Convert.ToInt32(combination[1].ToString());
                        this._combinations[i][2] = Convert.ToInt32(combination[2].ToString());
                        this._combinations[i][3] = Convert.ToInt32(combination[3].ToString());
                    }
                }

                return this._combinations;
            }
        }

        /// <summary>
        /// 获取线条前景色
        /// 线条颜色，十六进制格式；若为空则使用默认纯黑色(#000000)
        /// 将十六进制字符串通过ColorTranslator.FromHtml转换为System.Drawing.Color
        /// </summary>
        public Color ForeColor
        {
            get
            {
                if (this._foreColorHex == null)
                {
                    this._foreColorHex = this.mapLine.GetString("color", "");
                    // An empty or missing color becomes #000000 before conversion, so FromHtml
                    // always receives a value.
                    if(UtilString.IsEmpty(this._foreColorHex))
                    {
                        this._foreColorHex = "#000000";
                    }
                    _foreColor = ColorTranslator.FromHtml(this._foreColorHex);
                }

                return this._foreColor;
            }
            set
            {
                // Writing both fields keeps the hex marker non-null, so the getter no longer
                // consults the map.
                this._foreColorHex = ColorTranslator.ToHtml(value);
                _foreColor = value;
            }
        }
    }
}

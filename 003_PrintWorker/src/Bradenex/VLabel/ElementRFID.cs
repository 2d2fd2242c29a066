/*
 * Holds one RFID element's settings, parsed from JSON into a HashMap, and exposes the storage
 * area, data type and old and new passwords as string properties. Each getter reads its key once
 * on first access and caches it, returning an empty string when the key is absent. No value is
 * converted or checked.
 */
using BradeNex.Framework.Util;
using System;
using System.Text;
using BradeNex.Framework.Misc;

namespace Bradenex.VLabel
{
    /// <summary>
    /// RFID标签元素类
    /// 处理RFID电子标签相关的写入和配置信息
    /// </summary>
    public class ElementRFID
    {
        /// <summary>
        /// Null if deserialization in Init failed; every getter dereferences it.
        /// </summary>
        private HashMap mapRFID;

        private string _store;                   // RFID存储位置

        private string _dataType;                // RFID数据类型（ASCII文本、Hex十六进制等）

        private string _oldPassword;             // 访问RFID存储区的旧密码（用于密码保护的标签）

        private string _newPassword;             // 访问RFID存储区的新密码（用于更新标签的密码设置）

        /// <summary>
        /// 初始化RFID元素对象
        /// 从元素属性字符串中解析所有RFID配置信息
        /// </summary>
        /// <param name="elementRFIDString">来自服务器的JSON格式属性字符串，包含RFID的所有配置</param>
        public ElementRFID(String elementRFIDString)
        {
            this.Init(elementRFIDString);
        }


        /// <summary>
        /// 初始化RFID属性
        /// 将JSON字符串反序列化为HashMap，便于动态访问属性
        /// </summary>
        /// <param name="elementRFIDString">RFID配置的JSON字符串</param>
        private void Init(String elementRFIDString)
        {
            try
            {
                this.mapRFID = UtilJson.DeserializeToHashMap(elementRFIDString);
            }
            catch (Exception ex)
            {
                // The error is reported and swallowed, so the constructor does not throw.
                UtilMessage.ShowError(ex);
            }
        }

        /// <summary>
        /// 获取RFID存储位置
        /// </summary>
        public String Store
        {
            get
            {
                if (_store == null)
                {
                    // null is the unread marker. Because a missing key caches "", each key is read
                    // at most once.
                    _store = this.mapRFID.GetString("store", "");
                }

                return _store;
            }
        }

        /// <summary>
        /// 获取RFID数据类型
        /// RFID存储的数据类型：ASCII文本、Hex十六进制
        /// 决定存储在RFID标签中的数据编码方式
        /// </summary>
        public String DataType
        {
            get
            {
                if (_dataType == null)
                {
                    _dataType = this.mapRFID.GetString("dataType", "");
                }

                return _dataType;
            }
        }

        /// <summary>
        /// 获取RFID存储区域访问的旧密码
        /// 如果没有则为空，用于访问已加密的标签
        /// </summary>
        public String OldPassword
        {
            get
            {
                if (_oldPassword == null)
                {
                    _oldPassword = this.mapRFID.GetString("oldPassword", "");
                }

                return _oldPassword;
            }
        }

        /// <summary>
        /// 获取RFID存储区域访问的新密码
        /// 访问RFID存储数据区的密码，用于更新标签的访问权限
        /// </summary>
        public String NewPassword
        {
            get
            {
                if (_newPassword == null)
                {
                    _newPassword = this.mapRFID.GetString("newPassword", "");
                }

                return _newPassword;
            }
        }
    }
}

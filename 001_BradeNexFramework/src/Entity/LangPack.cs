/*
 * Translation table for UI text, stored as JSON under data\locale. Each source string is keyed by
 * its MD5 hash and maps language codes to text. L looks up the text for the current language.
 * Unseen text is first registered with the source as zh-CN, a prefixed zh-TW form and ???? for the
 * other languages, then saved to disk straight away. The current language comes from the lang
 * entry in config.ini, else the OS UI culture, else zh-CN. BatchForm and BatchControl walk a
 * WinForms control tree and pass any text containing CJK characters through L.
 */
using BradeNex.Framework.Config;
using BradeNex.Framework.Util;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace BradeNex.Framework.Entity
{
    public class LangPack
    {
        private static LangPack LANG_PACK;
        private static bool FLAG_LANG_INITIALIZED = false;
        /// <summary>
        /// Builds the shared instance, which reads the JSON file, on the first call and returns
        /// that same instance afterwards.
        /// </summary>
        public static LangPack GetLangPack()
        {
            if (!FLAG_LANG_INITIALIZED)
            {
                LANG_PACK = new LangPack();
                FLAG_LANG_INITIALIZED = true;
            }
            return LANG_PACK;
        }

        /// <summary>
        /// Placeholder stored for languages that have no translation yet. L treats it as missing.
        /// </summary>
        public const string UNTRANSLATED = "????";
        public const string zhCN = "zh-CN";
        public const string zhTW = "zh-TW";

        /// <summary>
        /// Save fills in every one of these languages for each entry. LANG falls back to zh-CN when
        /// the OS culture is not in this list.
        /// </summary>
        private static readonly string[] languages = new string[] { zhCN, zhTW, "en" };

        /// <summary>
        /// The outer key is the MD5 of the source text, the inner key a language code, and the
        /// value the text for that language.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> DIC_LANG;
        private bool FLAG_NEED_SAVE = false;


        public LangPack()
        {
            Init();
        }

        private void Init()
        {
            // A missing file starts an empty table, and Save creates the file once L meets its
            // first new text.
            if (File.Exists(LangJson))
            {
                string json = File.ReadAllText(LangJson, Encoding.UTF8);
                DIC_LANG = JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, string>>>(json);
            }
            else
            {
                DIC_LANG = new Dictionary<string, Dictionary<string, string>>();
            }
        }

        private void Save()
        {
            // Skips writing when nothing has been added since the last successful save.
            if (!FLAG_NEED_SAVE) return;
            // 保存之前，补全未翻译的字段
            foreach (string key in DIC_LANG.Keys)
            {
                // Every entry gets UNTRANSLATED for any language it lacks, so entries loaded from
                // a file without some language regain that key.
                Dictionary<string, string> dic = DIC_LANG[key];
                foreach (string language in languages)
                {
                    if (!dic.ContainsKey(language))
                    {
                        dic[language] = UNTRANSLATED;
                    }
                }
            }

            string json = JsonSerializer.Serialize(DIC_LANG, BradeNex.Framework.Config.GlobalConfig.SerializerOptions);
            string filePath = LangJson;
            // The flag is cleared only when the write succeeds, so after a failed write the next
            // new text triggers another save.
            if (UtilFile.WriteFile(filePath, json, "UTF-8"))
            {
                FLAG_NEED_SAVE = false;
            }
        }

        private static string path_locale;
        private static string PATH_LOCALE
        {
            get
            {
                if (path_locale == null)
                {
                    // Resolves to data\locale under the executable's folder. The path is cached
                    // only when CheckDirectory returns true. Until then the property returns null,
                    // and the next access tries again.
                    string path = UtilFile.Combine(Application.StartupPath, @"data\locale");
                    if (UtilFile.CheckDirectory(path, true))
                    {
                        path_locale = path;
                    }
                }
                return path_locale;
            }
        }
        
        private static IniFile ini_config;
        private static IniFile INI_CONFIG
        {
            get
            {
                if (ini_config == null)
                {
                    // Points at config.ini in a config folder beside the executable. An empty
                    // UTF-8 file is created when it is absent, then it is loaded once and kept for
                    // the process.
                    string path = UtilFile.Combine(Application.StartupPath, @"\config");
                    UtilFile.CheckDirectory(path, true);
                    string filePath = UtilFile.Combine(path, @"\config.ini");
                    if (!File.Exists(filePath))
                    {
                        UtilFile.CreateFile(filePath, "UTF-8");
                    }
                    ini_config = IniFile.GetIniFile(filePath);
                }
                return ini_config;
            }
        }

        private string langJson;
        private string LangJson
        {
            get
            {
                if (langJson == null)
                {
                    // Computed from PATH_LOCALE on first use and kept.
                    langJson = UtilFile.Combine(PATH_LOCALE, "lang.json");
                }
                return langJson;
            }
        }


        private static string lang = null;
        public static string LANG
        {
            get
            {
                // Resolution order is the cached value, then the lang key in config.ini, then the
                // OS UI culture. Whatever is found stays cached in the static field.
                if (lang.IsEmpty())
                {
                    lang = INI_CONFIG.getValue("lang");
                }
                if (lang.IsEmpty())
                {
                    lang = CultureInfo.CurrentUICulture.Name;
                    Log.Info("CultureInfo.CurrentUICulture.Name：" + lang);
                    // Any English culture, such as en-US or en-GB, collapses to "en". Any other
                    // culture outside languages, for example fr-FR, becomes zh-CN.
                    if (lang.StartsWith("en-"))
                    {
                        lang = "en";
                    }
                    if (!languages.Contains(lang))
                    {
                        lang = zhCN;
                    }
                }
                if (lang.IsEmpty())
                {
                    lang = zhCN;
                }
                return lang;
            }
            set
            {
                // Assigning writes the code to config.ini at once, so it persists across runs. The
                // value is not checked against languages.
                lang = value;
                INI_CONFIG.setValue("lang", lang);
                INI_CONFIG.Save();
            }
        }

        public string L(string text, params object[] args)
        {
            // The hash of the text is the lookup key, so identical source strings share one entry.
            string md5 = UtilSecurity.MD5(text);

            string result = UNTRANSLATED;
            // Unseen text is added and written to disk during this call, so the entry read below
            // exists.
            if (!DIC_LANG.ContainsKey(md5))
            {
                // text是新内容，需要保存
                FLAG_NEED_SAVE = true;
                AddText(md5, text);
                Save();
            }

            Dictionary<string, string> dic = DIC_LANG[md5];
            if (dic.ContainsKey(LANG))
            {
                result = dic[LANG];
            }
            // When the current language is missing or untranslated, the result is "??" followed by
            // the zh-CN source text.
            if (result.Equals(UNTRANSLATED))
            {
                result = "??" + dic[zhCN];
            }

            for (int i = 0; i < args.Length; ++i)
            {
                // Positional placeholders are filled by plain replacement. For example, a text
                // "{0} of {1}" with args 3 and 7 gives "3 of 7".
                result = result.Replace("{" + i + "}", args[i].ToString());
            }
            return result;
        }

        public void BatchForm(System.Windows.Forms.Form form)
        {
            // The form title goes through L whether or not it contains CJK characters.
            form.Text = L(form.Text);
            for (int i = 0; i < form.Controls.Count; ++i)
            {
                Control control = form.Controls[i];
                string text = control.Text;
                // Only text containing a character in U+4E00–U+9FA5, the common CJK ideographs, is
                // translated. Labels without such characters are left as they are.
                if (Regex.IsMatch(text, @"[\u4e00-\u9fa5]"))
                {
                    control.Text = L(text);
                }

                if (control.Controls.Count > 0)
                {
                    // Child containers go to BatchControl, which recurses to any depth.
                    BatchControl(control);
                }
            }
        }

        public void BatchControl(Control controlParent)
        {
            for (int i = 0; i < controlParent.Controls.Count; ++i)
            {
                Control control = controlParent.Controls[i];
                string text = control.Text;
                if (Regex.IsMatch(text, @"[\u4e00-\u9fa5]"))
                {
                    control.Text = L(text);
                }

                if (control.Controls.Count > 0)
                {
                    BatchControl(control);
                }
            }
        }



        private void AddText(string md5, string text)
        {
            // A new entry gets the source as zh-CN, the CNtoTW result as zh-TW and UNTRANSLATED
            // for each other language.
            Dictionary<string, string> dic = new Dictionary<string, string>();
            for (int i = 0; i < languages.Length; ++i)
            {
                string strLang = languages[i];
                if (strLang.Equals(zhCN))
                {
                    dic.Add(zhCN, text);
                }
                else if (strLang.Equals(zhTW))
                {
                    string textTW = CNtoTW(text);
                    dic.Add(zhTW, textTW);
                }
                else
                {
                    dic.Add(strLang, UNTRANSLATED);
                }
            }
            DIC_LANG.Add(md5, dic);
        }


        private string CNtoTW(string textCN)
        {
            // Returns the source text prefixed with "繁:". No character conversion is done here.
            return "繁:" + textCN;
        }
    }
}

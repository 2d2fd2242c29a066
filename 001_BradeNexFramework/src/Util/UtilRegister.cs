/*
 * Adds or removes a custom URL scheme under HKEY_CLASSES_ROOT so that opening a URL with that
 * scheme launches a given executable. Both methods report progress on the console. Instead of
 * throwing, they return false, with a separate message when registry permission is missing.
 */
using Microsoft.Win32;
using System;

namespace BradeNex.Framework.Util
{
    public static class UtilRegister
    {
        /// <summary>
        /// 注册一个自定义URL协议到系统（如 edgemgr）
        /// </summary>
        /// <param name="protocolName">协议名（如 edgemgr）</param>
        /// <param name="exePath">关联的可执行文件完整路径</param>
        /// <returns>注册是否成功</returns>
        public static bool RegisterProtocol(string protocolName, string exePath)
        {
            try
            {
                // 定义协议的描述
                string description = $"URL:{protocolName} Protocol";

                // 1. 创建协议根键（HKCR\edgemgr）
                using (RegistryKey protocolKey = Registry.ClassesRoot.CreateSubKey(protocolName))
                {
                    // 设置协议的描述值（空字符串）
                    protocolKey.SetValue("", description);
                    // 标记为URL协议（必需）
                    protocolKey.SetValue("URL Protocol", "");

                    // 2. 创建子键结构：shell\open\command
                    using (RegistryKey shellKey = protocolKey.CreateSubKey("shell"))
                    {
                        // CreateSubKey also opens keys that already exist, so registering a scheme
                        // again overwrites its values instead of failing.
                        using (RegistryKey openKey = shellKey.CreateSubKey("open"))
                        {
                            // The default value is the quoted executable path followed by a quoted
                            // %1, which the shell replaces with the full URL. A URL containing
                            // spaces therefore arrives as one argument.
                            using (RegistryKey commandKey = openKey.CreateSubKey("command"))
                            {
                                // 设置打开协议时执行的命令：带参数%1（传递完整URL）
                                commandKey.SetValue("", $"\"{exePath}\" \"%1\"");
                            }
                        }
                    }
                }

                Console.WriteLine($"成功注册协议 {protocolName}://，关联到 {exePath}");
                return true;
            }
            catch (UnauthorizedAccessException)
            {
                // Writing under HKEY_CLASSES_ROOT usually needs elevated rights, and a denial is
                // reported as false.
                Console.WriteLine("错误：需要管理员权限来写入注册表。请以管理员身份运行程序。");
                return false;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"注册失败：{ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// 从系统删除一个自定义URL协议（如 edgemgr）
        /// </summary>
        /// <param name="protocolName">协议名（如 edgemgr）</param>
        /// <returns>删除是否成功</returns>
        public static bool DeleteProtocol(string protocolName)
        {
            try
            {
                // 删除旧协议
                if (Registry.ClassesRoot.OpenSubKey(protocolName) != null)
                {
                    // DeleteSubKeyTree removes the scheme key together with everything below it,
                    // including the shell command.
                    Registry.ClassesRoot.DeleteSubKeyTree(protocolName);
                    Console.WriteLine($"成功删除旧协议 {protocolName}://");
                }
                else
                {
                    Console.WriteLine($"协议 {protocolName}:// 不存在，无需删除");
                }

                // A missing scheme also counts as success, so callers can delete before
                // registering without checking first.
                return true;
            }
            catch (UnauthorizedAccessException)
            {
                Console.WriteLine("错误：需要管理员权限来删除注册表。请以管理员身份运行程序。");
                return false;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"删除协议失败：{ex.Message}");
                return false;
            }
        }
    }
}

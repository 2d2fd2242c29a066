/*
 * Builds a text diagnostic report when a GDI+ call has thrown an ExternalException. AnalyzeError
 * copies the exception's codes, message and stack, then adds the process's GDI object count, the
 * thread id, a call-stack test for "Print", the state of the given Graphics, the thread's last
 * Win32 error and the installed font family count. A lock-guarded static counter numbers each
 * report in call order across threads, and ToString lays all fields out as one multi-line block.
 * Nothing is logged or rethrown here; the caller decides what to do with the returned object.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace PrintWorker.PrintWorker
{
    public class GdiPlusDiagnostic
    {
        // ========== Win32 API 定义 ==========

        [DllImport("user32.dll")]
        private static extern int GetGuiResources(IntPtr hProcess, int uiFlags);

        /// <summary>
        /// Returns the calling thread's last Win32 error code as it stands when GetLastErrorMessage
        /// runs, so it reflects whichever native call last set it on that thread.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern uint GetLastError();

        // ========== 诊断信息结构 ==========

        public class GdiPlusErrorInfo
        {
            public DateTime Timestamp { get; set; }           // 时间戳
            public int ErrorCode { get; set; }                // GDI+ 错误代码
            public int HResult { get; set; }                  // HRESULT
            public string Message { get; set; }               // 错误消息
            public string Context { get; set; }               // 发生上下文
            public string StackTrace { get; set; }            // 调用堆栈
            public int GdiHandleCount { get; set; }           // GDI对象数
            public int ThreadId { get; set; }                 // 线程ID
            public bool IsPrinting { get; set; }              // 是否打印中
            public string GraphicsState { get; set; }         // Graphics对象状态
            public string LastWin32Error { get; set; }        // Win32 GetLastError()
            public string FontCacheInfo { get; set; }         // 字体缓存信息
            public int ErrorSequence { get; set; }            // 错误序列号

            public override string ToString()
            {
                // ErrorCode and HResult print as eight uppercase hex digits, e.g. -2147467259
                // prints as 0x80004005; when no Graphics was passed, GraphicsState is null and its
                // section is left empty.
                return $@"
═══════════════════════════════════════════════════════════
📋 GDI+ 错误诊断报告 #{ErrorSequence}
─────────────────────────────────────────────────────────
⏰ 时间: {Timestamp:yyyy-MM-dd HH:mm:ss.fff}
🧵 线程: {ThreadId}
📊 错误码: 0x{ErrorCode:X8}
🔢 HRESULT: 0x{HResult:X8}
📝 消息: {Message}
🖨️ 打印上下文: {IsPrinting}
📈 GDI句柄数: {GdiHandleCount}
🔧 Win32错误: {LastWin32Error}
📚 字体信息: {FontCacheInfo}
━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━
🎨 Graphics状态:
{GraphicsState}
━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━
📍 上下文: {Context}
━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━
📚 调用堆栈:
{StackTrace}
═══════════════════════════════════════════════════════════
";
            }
        }

        // ========== 错误计数器 ==========

        private static readonly object _lock = new object();
        /// <summary>
        /// Shared by every AnalyzeError call and never reset, so sequence numbers keep rising for
        /// the life of the process.
        /// </summary>
        private static int _errorCount = 0;

        // ========== 核心诊断方法 ==========

        /// <summary>
        /// 分析 GDI+ 错误，生成诊断报告
        /// </summary>
        public static GdiPlusErrorInfo AnalyzeError(ExternalException ex, Graphics g, string context)
        {
            // The handle count is read here, before AnalyzeGraphicsState takes and releases an HDC
            // below.
            var info = new GdiPlusErrorInfo
            {
                Timestamp = DateTime.Now,
                ErrorCode = ex.ErrorCode,
                HResult = ex.HResult,
                Message = ex.Message,
                Context = context,
                StackTrace = ex.StackTrace,
                GdiHandleCount = GetGDIHandleCount(),
                ThreadId = Thread.CurrentThread.ManagedThreadId,
                IsPrinting = IsPrintingContext()
            };

            // 分析 Graphics 对象
            if (g != null)
            {
                // AnalyzeGraphicsState catches its own errors, so this catch only handles anything
                // that still escapes it and keeps the rest of the report from being lost.
                try
                {
                    info.GraphicsState = AnalyzeGraphicsState(g);
                }
                catch (Exception anyEx)
                {
                    info.GraphicsState = "分析失败: " + anyEx.Message;
                }
            }

            // 获取 Win32 错误
            info.LastWin32Error = GetLastErrorMessage();

            // 获取字体缓存信息
            info.FontCacheInfo = GetFontCacheInfo();

            // 计算序列号
            lock (_lock)
            {
                // Incrementing and reading under the same lock stops two concurrent errors from
                // getting the same number; the first report is #1.
                _errorCount++;
                info.ErrorSequence  = _errorCount;
            }

            return info;
        }

        /// <summary>
        /// 获取当前GDI句柄数
        /// </summary>
        public static int GetGDIHandleCount()
        {
            // GR_GDIOBJECTS (0) asks GetGuiResources for the GDI object count, and the call
            // returns 0 if it fails.
            const int GR_GDIOBJECTS = 0;
            var proc = Process.GetCurrentProcess();
            return GetGuiResources(proc.Handle, GR_GDIOBJECTS);
        }

        /// <summary>
        /// 分析 Graphics 对象状态
        /// </summary>
        private static string AnalyzeGraphicsState(Graphics g)
        {
            var sb = new StringBuilder();
            try
            {
                //1. 尝试获取 HDC
                IntPtr hdc = IntPtr.Zero;
                // If GetHdc throws, the finally still runs and the exception goes to the outer
                // catch, which records an overall failure and skips checks 2 to 4.
                try
                {
                    hdc = g.GetHdc();
                    sb.AppendLine($"✅ HDC: {hdc}");
                }
                finally
                {
                    // The HDC must be released before the next checks, because a Graphics with an
                    // outstanding HDC rejects most other calls.
                    if (hdc != IntPtr.Zero) g.ReleaseHdc(hdc);
                }

                // 2. 检查剪裁区域
                try
                {
                    // Each later check has its own catch, so one failing property is reported and
                    // the remaining ones still run.
                    var clipBounds = g.ClipBounds;
                    sb.AppendLine($"✅ ClipBounds: {clipBounds}");
                }
                catch (Exception ex2)
                {
                    sb.AppendLine($"❌ ClipBounds错误: {ex2.Message}");
                }

                // 3. 检查DPI
                try
                {
                    sb.AppendLine($"✅ DPI: {g.DpiX}x{g.DpiY}");
                }
                catch (Exception ex3)
                {
                    sb.AppendLine($"❌ DPI错误: {ex3.Message}");
                }

                // 4. 检查可见剪裁区
                try
                {
                    var visibleBounds = g.VisibleClipBounds;
                    sb.AppendLine($"✅ VisibleClipBounds: {visibleBounds}");
                }
                catch (Exception ex4)
                {
                    sb.AppendLine($"❌ VisibleClipBounds错误: {ex4.Message}");
                }
            }
            catch (Exception ex5)
            {
                sb.AppendLine($"❌ 整体分析失败: {ex5.Message}");
            }

            return sb.ToString();
        }

        /// <summary>
        /// 检查是否在打印上下文中
        /// </summary>
        private static bool IsPrintingContext()
        {
            // Captures the frames of the current thread at this point, including AnalyzeError and
            // everything that called it.
            var stackTrace = new StackTrace();
            var frames = stackTrace.GetFrames() ?? new StackFrame[0];

            // The test is a case-sensitive substring match on type names, and this class's own
            // full name, PrintWorker.PrintWorker.GdiPlusDiagnostic, contains "Print", so the
            // result is true whenever it is reached through AnalyzeError.
            return frames.Any(f =>
                f.GetMethod()?.DeclaringType?.FullName?.Contains("Print") == true);
        }

        /// <summary>
        /// 获取字体缓存信息
        /// </summary>
        private static string GetFontCacheInfo()
        {
            try
            {
                // Only the number of installed families is kept; any exception gives the fixed
                // fallback text instead.
                var fonts = FontFamily.Families;
                return $"系统字体数: {fonts.Length}";
            }
            catch
            {
                return "无法获取字体信息";
            }
        }

        /// <summary>
        /// 获取 Win32 最后错误
        /// </summary>
        private static string GetLastErrorMessage()
        {
            uint error = GetLastError();
            // A zero code gives a fixed message; otherwise the code is shown in decimal and hex,
            // e.g. 5 becomes "5 (0x00000005)".
            if (error == 0) return "无额外错误信息";
            return $"Win32错误码: {error} (0x{error:X8})";
        }
    }
}

/*
 * Defines the common print job record and two static result stores keyed by job id. Each new job
 * takes the next number from a process-wide counter, so ids are unique within one run and start at
 * 1. Results are put in with AddRipeData. They are collected once with getRipeDataString or
 * CheckPrintResult, which remove the entry as they read it.
 */
using BradeNex.Framework.Http;
using BradeNex.Framework.Util;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using ZXing;

namespace PrintWorker.Job
{
    /// <summary>
    /// 打印任务根类
    /// </summary>
    public class JobBase
    {
        /// <summary>
        /// Next id to hand out. It is read and advanced only inside the LockId lock in the
        /// constructor.
        /// </summary>
        private static int JOB_ID = 1;
        private static readonly object LockId = new object();
        public string PrinterName;
        public readonly int Id;
        public string TempletType = "DLabel";//标签类型
        public bool IsRaw = false;//是否原始模式 
        /// <summary>
        /// Seconds. JobStatus keeps this job's status entry for twice this value before a purge may
        /// drop it.
        /// </summary>
        public int timeout = 15;//超时时间
        public int Copies = 1;//打印份数 
        public string Layer = "";//图层名称 
        public int MaximumCopies = 1;//最大份数 
        public bool FLAG_PRINT = false;//是否打印 
        public bool FLAG_REVERSE = false;//是否反色反转黑白 
        public bool FLAG_WATERMARK = false;//是否打印水印 
        public string WATERMARK_STYLE = "default";//样式名称 
        public bool FLAG_SILENCE = false;//是否静默转换 
        public int PreviewIndex = 0;//预览章节号 
        public float PageMarginTop = -1314159f;//页边距上侧
        public float PageMarginLeft = -1314159f;//页边距 左侧
        public int Rotate = -1314159;//旋转角度
        public string ErrorMessage = "";//错误原因
        public int TaskID = 0;
        public string UserPK = "";
        public int PrintID = 0;
        public string DeviceBrand = "GP";//设备品牌 GP,JOYES
        public string RefOfficeId = "";//参考的本地组织的 OfficeId
        public Color SPECIFIED_COLOR;//图像二值化的参考颜色
        public string DocName = "标签打印任务进行中";
        public string Fullname;//预览图片的全路径
        public const int CHECK_FINISH_MAX_TIMES = 600;

        public JobBase()
        {
            // The lock stops two jobs built on different threads from reading the same counter
            // value. The first job gets 1, the next gets 2, and so on.
            lock (LockId)
            {
                Id = JOB_ID++;
            }
        }

        #region 告诉labelimagemanage打印完成后的结果。
        /// <summary>
        /// Each store is locked on the dictionary object itself. Every entry is handed out only
        /// once, because reading it also removes it.
        /// </summary>
        private static readonly Dictionary<int, List<string>> DIC_BASE64 = new Dictionary<int, List<string>>();
        private static readonly Dictionary<int, string> DIC_RIPDATA = new Dictionary<int, string>();
        public static void AddRipeData(int jobId, string ripeDataString)
        {
            Log.Info("收到 job_id = " + jobId + " 的计算后的数据。");
            lock (DIC_RIPDATA)
            {
                // Only the first result for an id is kept. A later result for the same id is
                // dropped until the first one has been taken.
                if (!DIC_RIPDATA.ContainsKey(jobId))
                {
                    DIC_RIPDATA.Add(jobId, ripeDataString);
                }
            }
        }
        public static string getRipeDataString(int jobId)
        {
            lock (DIC_RIPDATA)
            {
                if (DIC_RIPDATA.ContainsKey(jobId))
                {
                    string ret = DIC_RIPDATA[jobId];
                    // The entry is removed on read, so a second call for the same id returns null.
                    DIC_RIPDATA.Remove(jobId);
                    Log.Info("取到 job_id = " + jobId + " 的数据结果。");
                    return ret;
                }
                else
                    return null;
            }
        }
        /// <summary>
        /// 检查该job是否已经打印完成，能否返回base64字符串
        /// </summary>
        /// <param name="jobId">jobId</param>
        /// <returns>已完成返回base64字符串，未完成返回null</returns>
        public static List<string> CheckPrintResult(int jobId)
        {
            lock (DIC_BASE64)
            {
                // A null return means no result is stored for this id, either not yet or because
                // it was already taken.
                if (DIC_BASE64.ContainsKey(jobId))
                {
                    List<string> ret = DIC_BASE64[jobId];
                    DIC_BASE64.Remove(jobId);
                    Log.Info("取到 job_id = " + jobId + " 的base64结果。");
                    return ret;
                }
                else
                    return null;
            }
        }
        #endregion
    }
}

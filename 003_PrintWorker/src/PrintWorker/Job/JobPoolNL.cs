/*
 * Works like JobPoolCS but for NiceLabel jobs. AddJob also copies taskId, printId and userPk from
 * the request onto the job, defaulting to 0, 0 and empty when they are missing. JobRootPath
 * resolves to the same data\job folder as the CS pool.
 */
using BradeNex.Framework.Http;
using BradeNex.Framework.Util;
using System.Collections;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Text;
using ZXing;

namespace PrintWorker.Job
{
    public static class JobPoolNL
    {

        private static readonly Queue<JobNL> queue = new Queue<JobNL>();
        private static string jobRootPath;

        public static int Count
        {
            get
            {
                return queue.Count;
            }
        }
        public static string JobRootPath
        {
            get
            {
                if (null == jobRootPath)
                {
                    jobRootPath = UtilFile.Combine(Config.ProjectConfig.AppPath, "data\\job");
                    UtilFile.CheckDirectory(JobRootPath, true);
                }
                return jobRootPath;
            }
        }

        /// <summary>
        /// 将任务放到池子里
        /// </summary>
        /// <param name="dictionary">SOCKET传来的数据</param>
        public static JobBase AddJob(System.Collections.Generic.Dictionary<string, object> dictionary)
        {
            EntityRequest request = new EntityRequest(dictionary);
            JobNL job = new JobNL(dictionary);
            // Missing keys fall back to the given defaults. For example, a request without printId
            // yields PrintID 0.
            job.TaskID = request.GetInt("taskId", 0);
            job.PrintID = request.GetInt("printId", 0);
            job.UserPK = request.GetString("userPk", "");
            queue.Enqueue(job);
            return job;
        }
        /// <summary>
        /// 获取任务池里的任务
        /// </summary>
        /// <returns>Job任务</returns>
        public static JobNL GetJobNL()
        {
            // Queue.Dequeue throws InvalidOperationException when empty, so check Count first.
            return queue.Dequeue();
        }
    }
}

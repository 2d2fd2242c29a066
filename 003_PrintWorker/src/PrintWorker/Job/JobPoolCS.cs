/*
 * Holds CS jobs in a first-in, first-out queue. AddJob wraps the request dictionary in a JobCS and
 * enqueues it, and GetJobCS takes out the oldest job. JobRootPath gives the job folder under the
 * application path.
 */
using BradeNex.Framework.Http;
using BradeNex.Framework.Util;
using System.Collections;
using System.Collections.Generic;
using System.Drawing.Imaging;
using ZXing;

namespace PrintWorker.Job
{
    /// <summary>
    /// 任务池
    /// </summary>
    public static class JobPoolCS
    {

        private static readonly Queue<JobCS> queue = new Queue<JobCS>();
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
                // The path is built on first read and the directory is created then. Later reads
                // return the cached path.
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
            JobCS job = new JobCS(dictionary);
            queue.Enqueue(job);
            return job;
        }
        /// <summary>
        /// 获取任务池里的任务
        /// </summary>
        /// <returns>Job任务</returns>
        public static JobCS GetJobCS()
        {
            // Queue.Dequeue throws InvalidOperationException when the queue is empty, so check
            // Count before calling.
            return queue.Dequeue();
        }
    }
}

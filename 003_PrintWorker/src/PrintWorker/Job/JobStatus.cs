/*
 * Tracks the progress of each job in a static table keyed by job id. AddJobStatus registers a job,
 * JobFinished or JobError set STAGE to -1, and JobImage stores the returned base64 images.
 * GetJobImage blocks until STAGE is -1 and then returns those images. Entries are not removed when
 * read; instead every eleventh AddJobStatus call purges entries older than twice their job's
 * timeout.
 */
using System;
using System.Collections.Generic;

namespace PrintWorker.Job
{
    public class JobStatus
    {
        /// <summary>
        /// The moment after which JobStatusClear may drop this entry: creation time plus 2 ×
        /// timeout seconds, e.g. 30 s for the default timeout of 15.
        /// </summary>
        readonly DateTime dtTimeoutRemove;
        #region 基本属性
        private int _stage;
        private string _error;

        private List<string> list_base64;
        /// <summary>
        /// GetJobImage waits up to 1200 × 50 ms = 60 s before giving up.
        /// </summary>
        private const int CHECK_PRINT_RESULT_INTERVAL = 50;
        private const int CHECK_PRINT_RESULT_MAX_TIMES = 1200;
        #endregion

        #region getter和setter
        public int STAGE
        {
            get { return _stage; }
            set { _stage = value; }
        }

       public string ERROR
       {
           get { return _error; }
           set { _error = value; }
       }
        public List<string> LIST_BASE64
        {
            get { return list_base64; }
            set { list_base64 = value; }
        }

       

        #endregion
        #region Job状态池

        private static readonly Dictionary<int, JobStatus> DicJobStatus = new Dictionary<int, JobStatus>();
        #endregion
        public JobStatus(int timeout = 15)
        {
            _stage = 0;
            _error = "";
            list_base64 = new List<string>();

            dtTimeoutRemove = DateTime.Now.AddSeconds(2 * timeout);
        }
        public void Clear()
        {
            list_base64.Clear();
            list_base64 = null;
            _error = null;
        }

        private static int count = 1;
        #region  静态方法
        public static void AddJobStatus(Job.JobBase job)
        {
            // count is compared before it increments. Calls 1 to 10 see 1 to 10; the 11th call
            // sees 11, triggers a purge and restarts the count. Purges therefore run on calls 11,
            // 22, 33 and so on.
            if (count++ > 10)
            {
                count = 1;
                JobStatusClear();
            }
            if (!DicJobStatus.ContainsKey(job.Id))
            {
                DicJobStatus.Add(job.Id, new JobStatus(job.timeout));
            }
            else
            {
                // Registering the same job id twice throws instead of replacing the existing
                // status.
                throw new Exception(string.Format("JobStatus {0} already exists", job.Id));
            }
        }
        /// <summary>
        /// 检测job是否存在
        /// </summary>
        /// <param name="jobId"></param>
        /// <returns></returns>
        public static bool HasJobStatus(int jobId)
        {
            return DicJobStatus.ContainsKey(jobId);
        }

        public static void JobFinished(int jobId)
        {
            // -1 is the finished marker GetJobImage waits for. The indexer throws
            // KeyNotFoundException for an unknown id.
            DicJobStatus[jobId].STAGE = -1;
        }

        public static void JobError(int jobId, string error)
        {
            JobStatus JobStatus = DicJobStatus[jobId];
            JobStatus.ERROR = error;
            // An error ends the job the same way as success, so a waiting GetJobImage returns
            // whatever LIST_BASE64 holds at that point.
            JobStatus.STAGE = -1;
        }
        /// <summary>
        ///  存打印回来的图片base64
        /// </summary>
        /// <param name="jobId">jobId</param>
        /// <param name="listBase64"></param>
        public static void JobImage(int jobId, List<string> listBase64)
        {
            DicJobStatus[jobId].LIST_BASE64 = listBase64;
        }
         /// <summary>
        /// 得到打印回来的图片base64
        /// </summary>
        /// <param name="jobId"></param>
        /// <returns></returns>
        public static List<string> GetJobImage(int jobId)
        {
            JobStatus JobStatus = DicJobStatus[jobId];
            if (JobStatus == null)
                return null;
            // Polls the shared entry, so a STAGE set from another thread ends the wait. The thread
            // sleeps between checks.
            for(int i=0;i< CHECK_PRINT_RESULT_MAX_TIMES; i++)
            {
                if (JobStatus.STAGE == -1)
                {
                    return JobStatus.LIST_BASE64;
                }
                System.Threading.Thread.Sleep(CHECK_PRINT_RESULT_INTERVAL);
            }
            throw new Exception("GetJobImage Timeout");
        }
        public static JobStatus GetJobStatus(int jobId)
        {
            if (DicJobStatus.ContainsKey(jobId))
            {
                return DicJobStatus[jobId];
            }
            else
                throw new Exception("Job(" + jobId + ") does not exist");
        }
        private static void JobStatusClear()
        {
            JobStatus jobStatus;
            List<int> listKeyToRemove = new List<int>();
            // Keys are collected first because removing from a Dictionary while enumerating it
            // throws.
            foreach (int key in DicJobStatus.Keys)
            {
                jobStatus = DicJobStatus[key];
                if (DateTime.Now > jobStatus.dtTimeoutRemove)
                {
                    listKeyToRemove.Add(key);
                }
            }
            for (int i = 0; i < listKeyToRemove.Count; i++)
            {
                JobStatus job = DicJobStatus[listKeyToRemove[i]];
                // Clear sets the list to null, so code still holding this JobStatus will see a
                // null LIST_BASE64.
                job.Clear();
                DicJobStatus.Remove(listKeyToRemove[i]);
            }

        }
        #endregion
    }
}

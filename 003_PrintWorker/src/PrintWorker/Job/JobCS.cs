/*
 * Job for the CS label printer path. It keeps the request dictionary as received, exposed through
 * GetDictionary, and adds nothing else to JobBase.
 */
using System.Collections.Generic;

namespace PrintWorker.Job
{
    /// <summary>
    /// CSLPPX2标签打印机任务
    /// </summary>
    public class JobCS : Job.JobBase
    {
       
        private Dictionary<string, object> mDictionary;

        public Dictionary<string, object> GetDictionary()
        {
            return mDictionary;
        }
        public JobCS(Dictionary<string, object> dictionary) : base()
        {
           
            mDictionary = dictionary;

        }

       
    }
}

/*
 * Job for the NiceLabel path. It keeps the request dictionary as received, exposed through
 * GetDictionary, and adds nothing else to JobBase.
 */
using System.Collections.Generic;

namespace PrintWorker.Job
{
    /// <summary>
    ///  NiceLabel标签机任务
    /// </summary>
    public class JobNL : Job.JobBase
    {
       
        private Dictionary<string, object> mDictionary;

        public Dictionary<string, object> GetDictionary()
        {
            return mDictionary;
        }
        public JobNL(Dictionary<string, object> dictionary) : base()
        {
           
            mDictionary = dictionary;

        }

       
    }
}

/*
 * Exception for a state that should not occur; its message is either "Unexpected state." or one
 * supplied by the caller.
 */
using System;

namespace BradeNex.Framework.Ex
{
    /// <summary>
    /// 不应出现的状态。
    /// </summary>
    public class UnexpectedException : Exception
    {
        public UnexpectedException() : base("Unexpected state.")
        {
        }

        public UnexpectedException(string message) : base(message)
        {
        }
    }
}

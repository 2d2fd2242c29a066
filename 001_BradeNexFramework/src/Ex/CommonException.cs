/*
 * Exception type for business errors; it carries only the message it is given.
 */
using System;

namespace BradeNex.Framework.Ex
{
    /// <summary>
    /// 业务错误，Message返回给客户端。
    /// </summary>
    public class CommonException : Exception
    {
        public CommonException(string message) : base(message)
        {
        }
    }
}

/*
 * Exception for unimplemented features; it always carries the fixed message "Not implemented.".
 */
using System;

namespace BradeNex.Framework.Ex
{
    /// <summary>
    /// 功能尚未实现。
    /// </summary>
    public class UnImplementException : Exception
    {
        public UnImplementException() : base("Not implemented.")
        {
        }
    }
}

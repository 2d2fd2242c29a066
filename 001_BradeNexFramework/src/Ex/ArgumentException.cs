namespace BradeNex.Framework.Ex
{
    /// <summary>
    /// 参数错误。
    /// </summary>
    public class ArgumentException : System.ArgumentException
    {
    }
}

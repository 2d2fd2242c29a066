namespace PelleDor.Utils
{
    /// <summary>
    /// Class giả lập static variables trong java.
    /// </summary>
    public class Variables
    {
        /// <summary>
        /// Hiển thị không có mép hay không.
        /// </summary>
        public static bool LastCutAfter { get; set; } //isNoChamfer
    }
}

namespace PelleDor.Utils
{
    /// <summary>
    /// Default logger that discards every message.
    /// </summary>
    internal class WindowsLog : ILogger
    {
        public void V(string tag, string message)
        {
            return;
        }
    }
}

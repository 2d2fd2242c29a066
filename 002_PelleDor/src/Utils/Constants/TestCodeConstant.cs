namespace PelleDor.Utils.Constants
{
    /// <summary>
    /// Two-digit codes that select a built-in test pattern.
    /// </summary>
    class TestCodeConstant
    {
        public const string GRAPH_THREE_SEGMENT = "00";
        public const string GRAPH_GRID = "01";
        public const string GRAPH_RULER = "02";
        public const string GRAPH_LOGO = "03";
    }
}

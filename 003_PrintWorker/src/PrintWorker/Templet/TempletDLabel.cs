/*
 * DLabel template whose GetInstance builds a new DLabel label object from Content on every call,
 * so later changes to Content reach later instances.
 */
namespace PrintWorker.Templet
{
    /// <summary>
    /// DLabel模板（ALabel也用它）
    /// </summary>
    public class TempletDLabel : TempletBase
    {
        public TempletDLabel(string key) : base(key)
        {
            Type = "DLabel";
        }

        public Bradenex.DLabel.BradenexLabel GetInstance()
        {
            return new Bradenex.DLabel.BradenexLabel(Content);
        }
    }
}

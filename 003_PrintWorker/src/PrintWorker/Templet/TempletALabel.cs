/*
 * Template of type ALabel that adds nothing to the shared template fields but its type tag.
 */
namespace PrintWorker.Templet
{
    /// <summary>
    /// ALabel模板
    /// </summary>
    public class TempletALabel : TempletBase
    {
        public TempletALabel(string key) : base(key)
        {
            Type = "ALabel";
        }
    }
}

/*
 * Holds a label's type name, which starts as "DLabel" for every new instance.
 */
namespace Bradenex
{
    public class BaseLabel
    {
        public string LabelType = "DLabel";

        public BaseLabel()
        {
        }
    }
}

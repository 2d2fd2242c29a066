/*
 * Consumable details reply; ToString prints total labels, paper colour, ribbon colour and label
 * type in that order inside {DT;...|}.
 */
namespace PelleDor.Printers.Responses
{
    public class DTResponse
    {
        public override string ToString()
        {
            string str = "{DT;" + this.TotalLabel + "," + this.PaperColor + "," + this.RibbColor + "," + this.LabelType + "|}";
            return str;
        }
        //标签总量0-245
        public int TotalLabel { get; set; }
        //纸带颜色
        public MaterialColorEnum PaperColor { get; set; }
        //色带颜色
        public MaterialColorEnum RibbColor { get; set; }
        //标签类型
        public MaterialTypeEnum LabelType { get; set; }
    }
}

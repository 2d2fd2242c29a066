/*
 * Model name and firmware version reply; its ToString follows the tag with a comma, {WO,...|}, not
 * a semicolon.
 */
namespace PelleDor.Printers.Responses
{
    public class WOResponse
    {
        public override string ToString()
        {
            string str = "{WO," + this.ModelName + "," + this.Version + "|}";
            return str;
        }
        //机型名称
        public string ModelName { get; set; }
        //固件版本
        public string Version { get; set; }
    }
}

/*
 * Factory date reply held as three strings; GetFactoryTime joins Year, Month and Day with no
 * separator.
 */
namespace PelleDor.Printers.Responses
{
    public class PCResponse
    {
        public string GetFactoryTime()
        {
            return Year + Month + Day;
        }

        public override string ToString()
        {
            string str = "{PC;" + this.Year + "," + this.Month + "," + this.Day + "|}";
            return str;
        }
        //设备出厂时间
        public string Year { get; set; }
    
        public string Month { get; set; }
    
        public string Day { get; set; }
    }
}

/*
 * System timestamp reply; ToString writes IndexCode first, then Time, inside {PT;...|}.
 */
namespace PelleDor.Printers.Responses
{
    public class PTResponse
    {
        public override string ToString()
        {
            string str = "{PT;" + this.IndexCode + "," + this.Time + "|}";
            return str;
        }
        //系统生产时间戳
        public int Time { get; set; }
        //系统信息 设置的索引码
        public string IndexCode { get; set; }
    }
}

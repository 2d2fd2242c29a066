/*
 * Serial number reply, printed as {PN;serial|} by ToString.
 */
namespace PelleDor.Printers.Responses
{
    public class PNResponse
    {
        public override string ToString()
        {
            string str = "{PN;" + this.SerialNO + "|}";
            return str;
        }
        //设备序列号
        public string SerialNO { get; set; }
    }
}

/*
 * Model number reply, printed as {PB;model|} by ToString.
 */
namespace PelleDor.Printers.Responses
{
    public class PBResponse
    {
        public override string ToString()
        {
            string str = "{PB;" + this.ModelNO + "|}";
            return str;
        }
        //机型型号
        public string ModelNO { get; set; }
    }
}

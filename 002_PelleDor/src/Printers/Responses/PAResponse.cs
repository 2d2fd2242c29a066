/*
 * Consumable identity reply; ToString writes IndexCode before ModelNameSection, the reverse of
 * their declaration order.
 */
namespace PelleDor.Printers.Responses
{
    public class PAResponse
    {
        public override string ToString()
        {
            string str = "{PA;" + this.IndexCode + "," + this.ModelNameSection + "|}";
            return str;

        }
        //耗材识别码
        public string ModelNameSection { get; set; }

        //耗材型号的索引码
        public string IndexCode { get; set; }
    }
}

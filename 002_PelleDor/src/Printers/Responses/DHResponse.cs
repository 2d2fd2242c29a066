/*
 * Holds the cache value from a DH reply, which is -1 when the code byte was not recognized.
 */
namespace PelleDor.Printers.Responses
{
    public class DHResponse
    {
        public int Cache { get; set; }
        public override string ToString()
        {
            return "{DH;" + Cache.ToString() + "|}";
        }
    }
}

/*
 * Holds the info text from a PI reply and renders it in braced form.
 */
namespace PelleDor.Printers.Responses
{
    public class PIResponse
    {
        public string Info { get; set; }

        public override string ToString()
        {
            return "{PI;" + Info + "|}";
        }
    }
}

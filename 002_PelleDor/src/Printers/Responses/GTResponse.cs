/*
 * Holds the integer time from a GT reply and renders it in braced form.
 */
namespace PelleDor.Printers.Responses
{
    public class GTResponse
    {

        public int Time { get; set; }
        public override string ToString()
        {
            return "{GT;" + Time.ToString() + "|}";
        }
    }
}

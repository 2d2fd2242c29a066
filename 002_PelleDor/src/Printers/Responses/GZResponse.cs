/*
 * Holds the integer length from a GZ reply and renders it in braced form.
 */
namespace PelleDor.Printers.Responses
{
    public class GZResponse
    {

        public int Length { get; set; }
        public override string ToString()
        {
            return "{GZ;" + Length.ToString() + "|}";
        }
    }
}

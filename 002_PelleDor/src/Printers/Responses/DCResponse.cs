/*
 * Holds a length and a time from a DC reply; ToString joins them with a comma inside braces.
 */
namespace PelleDor.Printers.Responses
{
    public class DCResponse
    {
        public int Length { get; set; }
        public int Time { get; set; }
        public override string ToString()
        {
            return "{DC;" + Length.ToString() + "," + Time.ToString() + "|}";
        }
    }
}

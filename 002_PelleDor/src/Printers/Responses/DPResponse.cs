/*
 * Holds the material name cut from a DP reply; it stays null when no name was found.
 */
namespace PelleDor.Printers.Responses
{
    public class DPResponse
    {
        public string MaterialName { get; set; }

        public override string ToString()
        {
            return "{DP;" + MaterialName + "|}";
        }
    }
}

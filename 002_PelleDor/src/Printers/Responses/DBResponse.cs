/*
 * Holds the firmware version text from a DB reply and renders it in braced form.
 */
namespace PelleDor.Printers.Responses
{
    public class DBResponse
    {
        public string FirmwareVersion { get; set; }
        public override string ToString()
        {
            return "{DB;" + FirmwareVersion + "|}";
        }
    }
}

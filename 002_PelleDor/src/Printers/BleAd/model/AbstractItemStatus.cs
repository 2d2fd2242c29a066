/*
 * Base for decoded status parts; StatusValid false means the bytes were null or too short.
 */
namespace PelleDor.Printers.BleAd.model
{
    public class AbstractItemStatus
    {
        public bool StatusValid { get; set; }
    }
}

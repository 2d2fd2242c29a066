/*
 * Callbacks for the start, timeout and success of a manual cut.
 */
namespace PelleDor.Printers
{
    public interface IManualCutCallback
    {
        void CutStart();
        void CutTimeout();
        void CutOK();
    }
}

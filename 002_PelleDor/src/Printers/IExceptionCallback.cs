/*
 * Enumerates printing error kinds and declares the callback interface through which a caller is
 * told of them; the length and count callbacks carry what remains and what the job needs.
 */
namespace PelleDor.Printers
{

    /// <summary>
    /// Only the first member is given a value; the rest follow implicitly, so
    /// ResponseNotMatchedError is 11.
    /// </summary>
    public enum PrintingErrorEnum
    {
        InvalidMaterial = 0,
        NoMaterial,
        ScissorsError,
        CabinOpen,
        PrintDataValidationError,
        MaterialLengthInsufficient,
        MaterialCountInsufficient,
        MaterialTypeError,
        PrintCanceled,
        CommandTimeoutError,
        HandShakeError,
        ResponseNotMatchedError
    }

    public interface IExceptionCallback
    {
        void OnInvalidMaterial();
        void OnNoMaterial();
        void OnScissorsError();
        void OnCabinOpen();
        void OnCancelPrint();
        void OnPrintDataValidationError();
        void OnMaterialLengthInsufficient(float materialLengthLeft, float lengthNeeded);
        void OnMaterialCountInsufficient(int materialCountLeft, int countNeeded);
        void OnMaterialTypeError();
        void OnCommandTimeoutError(string CommandName);
        void OnHandShakeError();
    }
}

/*
 * Wraps a language code as the "DE" command parameter, using the given bytes unchanged as Value.
 */
namespace PelleDor.Commands.ParameterData
{
    public class DEParameterData : AbstractParameterData
    {
        public byte[] LanguageCode { get; set; }

        public DEParameterData(byte[] languageCode)
        {
            this.LanguageCode = languageCode;
            this.Name = "DE";
            this.Value = languageCode;
        }

    }
}

/*
 * Holds the decoded language from a GL reply; ToString prints the enum member name.
 */
namespace PelleDor.Printers.Responses
{
    public class GLResponse
    {

        public LanguageEnum Language { get; set; }

        public override string ToString()
        {
            return "{GL;" + Language.ToString() + "|}";
        }
    }
}

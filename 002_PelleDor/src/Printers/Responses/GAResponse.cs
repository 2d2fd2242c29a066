/*
 * Holds the article number text from a GA reply and renders it in braced form.
 */
namespace PelleDor.Printers.Responses
{
    public class GAResponse
    {
        public string ArticleNumber { get; set; }
        public override string ToString()
        {
            return "{GA;" + ArticleNumber + "|}";
        }
    }
}

/*
 * Holds an error message and suggestions text; both start as empty strings, not null.
 */
namespace Ixlevik.PelleNor.Interfaces
{
    public class FormattedServerError
    {
        public string Message { get; set; }
        public string Suggestions { get; set; }

        public FormattedServerError() 
        {
            Message = string.Empty;
            Suggestions = string.Empty;
        }
    }
}

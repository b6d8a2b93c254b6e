// Stand-in for the outside Enterprise Library's ValidationResult: a small working replacement written for this project.
namespace Microsoft.Practices.EnterpriseLibrary.Validation
{
    /// <summary>One validation finding.</summary>
    public class ValidationResult
    {
        private readonly string _message;

        public ValidationResult(string message)
        {
            this._message = message;
        }

        public string Message
        {
            get { return this._message; }
        }
    }
}

namespace Encore.Exception
{
    /// <summary>
    /// A data access call failed; the cause is the inner exception.
    /// </summary>
    public class DataAccessException : System.Exception
    {
        public DataAccessException(string message) : base(message)
        {
        }

        public DataAccessException(string message, System.Exception innerException) : base(message, innerException)
        {
        }
    }
}

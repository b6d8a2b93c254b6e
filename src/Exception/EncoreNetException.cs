/*
 * Exception that carries only a message, with no constructor taking an inner exception.
 */
namespace Encore.Exception
{
    public class EncoreNetException : System.Exception
    {
        public EncoreNetException(string message) : base(message)
        {
        }
    }
}

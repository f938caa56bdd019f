/*
 * SystemException subclass with empty, message and message-plus-cause constructors that add no
 * state or behavior.
 */
namespace Animation2
{
  public class GameLoadException : System.SystemException
  {
    public GameLoadException(string message) : base(message)
    {
    }

    public GameLoadException(string message, System.Exception cause) : base(message, cause)
    {
    }

    public GameLoadException()
    {
    }
  }
}

/*
 * A SystemException subclass; each constructor hands its message and optional cause unchanged to
 * the base.
 */
namespace Animation2
{
  public class GameException : System.SystemException
  {
    public GameException(string message) : base(message)
    {
    }

    public GameException(string message, System.Exception cause) : base(message, cause)
    {
    }

    public GameException()
    {
    }
  }
}

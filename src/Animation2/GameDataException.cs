/*
 * A SystemException subclass whose three constructors pass an optional message and cause straight
 * to the base.
 */
namespace Animation2
{
  public class GameDataException : System.SystemException
  {
    public GameDataException(string message) : base(message)
    {
    }

    public GameDataException(string message, System.Exception cause) : base(message, cause)
    {
    }

    public GameDataException()
    {
    }
  }
}

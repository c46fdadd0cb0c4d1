/*
 * Reports invalid input; other exceptions get wrapped into it with the cause kept.
 */
using System;

namespace WebSensorParser.Verifiers
{
  public class ParseException : Exception
  {
    public ParseException(string message) : base(message)
    {
    }

    public ParseException(string message, Exception innerException) : base(message, innerException)
    {
    }
  }
}

// Stand-in for the maker's controller library, which can't be had here: its log.
using System;

namespace DRAVEVIO.Robotics.Paint.Logging
{
  public static class Log
  {
    /// <summary>
    /// Writes the exception to standard error.
    /// </summary>
    public static void Exception(Exception ex)
    {
      Console.Error.WriteLine(ex);
    }
  }
}

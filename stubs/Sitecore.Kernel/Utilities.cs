// A stand-in for the host platform's kernel API: argument checks, logging and size estimates.
namespace Sitecore.Diagnostics
{
  using System;

  /// <summary>
  /// Stand-in for the kernel's argument checks.
  /// </summary>
  public static class Assert
  {
    public static void ArgumentNotNull(object argument, string argumentName)
    {
      if (argument == null)
      {
        throw new ArgumentNullException(argumentName);
      }
    }

    public static void ArgumentNotNullOrEmpty(string argument, string argumentName)
    {
      ArgumentNotNull(argument, argumentName);
      if (argument.Length == 0)
      {
        throw new ArgumentException("Empty strings are not allowed.", argumentName);
      }
    }
  }

  /// <summary>
  /// Stand-in for the kernel's log: one line a message on standard error.
  /// </summary>
  public static class Log
  {
    public static void Info(string message, object owner)
    {
      Write("INFO", message, owner);
    }

    public static void Warn(string message, object owner)
    {
      Write("WARN", message, owner);
    }

    public static void Error(string message, object owner)
    {
      Write("ERROR", message, owner);
    }

    public static void Error(string message, Exception exception, object owner)
    {
      Write("ERROR", message + " " + exception.Message, owner);
    }

    private static void Write(string level, string message, object owner)
    {
      Console.Error.WriteLine("{0} {1} ({2})", level, message, owner);
    }
  }
}

namespace Sitecore.Reflection
{
  /// <summary>
  /// Stand-in for the kernel's size estimates, in bytes.
  /// </summary>
  public static class TypeUtil
  {
    public static long SizeOfString(string value)
    {
      return value == null ? 0 : 2L * value.Length;
    }

    public static long SizeOfGuid()
    {
      return 16;
    }
  }
}

/*
 * Writes info messages to the Sitecore log only when Settings.LoggingEnabled is set, optionally
 * adding elapsed milliseconds from a named Stopwatch. The Error overloads ignore the flag. Every
 * caller shares the one static timer dictionary.
 */
namespace CRMSecurityProvider.Utils
{
  using System;
  using System.Collections.Generic;
  using System.Diagnostics;

  using Configuration;

  using Log = Sitecore.Diagnostics.Log;

  /// <summary>
  /// Writes progress through the kernel's log when logging is enabled, timing each named step;
  /// errors are always written.
  /// </summary>
  public static class ConditionalLog
  {
    private static readonly Dictionary<string, Stopwatch> Timers = new Dictionary<string, Stopwatch>();

    public static void Info(string message, object owner, TimerAction action, string timerName)
    {
      if (!Settings.LoggingEnabled)
      {
        return;
      }

      lock (Timers)
      {
        Stopwatch timer;
        // Start replaces any running timer of that name without logging its time. Tick appends the
        // elapsed time and keeps the timer; Stop appends it and then drops the timer. Tick or Stop
        // on an unknown name logs the plain message.
        if (action == TimerAction.Start)
        {
          Timers[timerName] = Stopwatch.StartNew();
        }
        else if (Timers.TryGetValue(timerName, out timer))
        {
          message = String.Format("{0} ({1} ms)", message, timer.ElapsedMilliseconds);
          if (action == TimerAction.Stop)
          {
            Timers.Remove(timerName);
          }
        }
      }

      Log.Info(message, owner);
    }

    public static void Error(string message, Exception exception, object owner)
    {
      Log.Error(message, exception, owner);
    }

    public static void Error(string message, object owner)
    {
      Log.Error(message, owner);
    }
  }
}

namespace CRMSecurityProvider.Utils
{
  using System;

  public static class MainUtil
  {
    /// <summary>
    /// Reads "1", "true" and "yes" as true, "0", "false" and "no" as false, in any case; anything
    /// else gives the default.
    /// </summary>
    public static bool GetBool(string value, bool defaultValue)
    {
      switch ((value ?? String.Empty).Trim().ToLowerInvariant())
      {
        case "1":
        case "true":
        case "yes":
          return true;
        case "0":
        case "false":
        case "no":
          return false;
        default:
          return defaultValue;
      }
    }
  }
}

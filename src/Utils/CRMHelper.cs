namespace CRMSecurityProvider.Utils
{
  using Sitecore.Diagnostics;

  public static class CRMHelper
  {
    /// <summary>
    /// Shows a message to the user, written as a warning to the log, since there is no user
    /// interface here.
    /// </summary>
    public static void ShowMessage(string message)
    {
      Log.Warn(message, typeof(CRMHelper));
    }
  }
}

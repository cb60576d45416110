namespace CRMSecurityProvider.Utils
{
  /// <summary>
  /// What a logged step does with its named timer.
  /// </summary>
  public enum TimerAction
  {
    Start,
    Tick,
    Stop
  }
}

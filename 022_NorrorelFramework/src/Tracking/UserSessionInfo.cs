namespace Norrorel.Framework.Tracking
{
  /// <summary>
  /// Tenant, user and session values, in the same shape as
  /// NorrorelTrackRequest.SetContextInformation takes them.
  /// </summary>
  public record UserSessionInfo(string Tenant, string Username, string SessionToken)
  {
  }

}

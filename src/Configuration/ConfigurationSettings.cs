namespace CRMSecurityProvider.Configuration
{
  /// <summary>
  /// The connection settings of one wrapper, filled by its caller.
  /// </summary>
  public class ConfigurationSettings
  {
    /// <summary>
    /// The URL of the CRM web service (crmservice.asmx).
    /// </summary>
    public string Url { get; set; }

    /// <summary>
    /// The URL of the CRM metadata service (metadataservice.asmx).
    /// </summary>
    public string MetadataUrl { get; set; }

    /// <summary>
    /// The login, as "DOMAIN\user" or "user".
    /// </summary>
    public string User { get; set; }

    public string Password { get; set; }

    /// <summary>
    /// The contact attribute that holds the user name.
    /// </summary>
    public string UniqueKeyProperty { get; set; }

    /// <summary>
    /// The page size of member queries.
    /// </summary>
    public int FetchThrottlingPageSize { get; set; }
  }
}

namespace CRMSecurityProvider.Configuration
{
  using System;

  /// <summary>
  /// The settings shared by every wrapper: cache lifetimes and size, and logging.
  /// </summary>
  public static class Settings
  {
    static Settings()
    {
      UserCacheLifetime = TimeSpan.FromMinutes(5);
      RoleCacheLifetime = TimeSpan.FromMinutes(5);
      CacheSize = 10 * 1024 * 1024;
    }

    public static TimeSpan UserCacheLifetime { get; set; }

    /// <summary>
    /// The lifetime of roles and of both membership caches.
    /// </summary>
    public static TimeSpan RoleCacheLifetime { get; set; }

    public static long CacheSize { get; set; }

    public static bool LoggingEnabled { get; set; }
  }
}

namespace CRMSecurityProvider.Sources.Caches
{
  using System;
  using Sitecore.Caching;
  using Sitecore.Reflection;

  /// <summary>
  /// Role-to-members cache whose entries expire a fixed span after they are written.
  /// </summary>
  public class StringCache : CustomCache
  {
    internal StringCache(string name, long size, TimeSpan expirationSpan)
      : base(name, size)
    {
      this.ExpirationSpan = expirationSpan;
    }

    public TimeSpan ExpirationSpan { get; private set; }

    public void Clear()
    {
      this.InnerCache.Clear();
    }

    public string Get(string roleName)
    {
      return (string)this.InnerCache[roleName];
    }

    public void Remove(string roleName)
    {
      this.InnerCache.Remove(roleName);
    }

    public void Add(string roleName, string membersToCache)
    {
      // The absolute expiry is computed per write, so re-setting a role restarts its lifetime.
      this.InnerCache.Add(roleName, membersToCache, TypeUtil.SizeOfString(membersToCache), DateTime.UtcNow.Add(this.ExpirationSpan));
    }
  }
}

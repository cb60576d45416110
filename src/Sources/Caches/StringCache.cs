namespace CRMSecurityProvider.Sources.Caches
{
  using System;
  using Sitecore.Caching;
  using Sitecore.Reflection;

  /// <summary>
  /// A cache of joined names, a role's members or a user's roles, whose entries expire a fixed span
  /// after they are written.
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

    public string Get(string key)
    {
      return (string)this.InnerCache[key];
    }

    public void Remove(string key)
    {
      this.InnerCache.Remove(key);
    }

    public void Add(string key, string value)
    {
      // The absolute expiry is computed per write, so adding a key again restarts its lifetime.
      this.InnerCache.Add(key, value, TypeUtil.SizeOfString(value), DateTime.UtcNow.Add(this.ExpirationSpan));
    }
  }
}

/*
 * Caches CRM users under two linked entries: the user name maps to the user's ID, and the ID's
 * string form maps to the CRMUser itself. Lookups and removals by name go through the ID entry,
 * and removal by ID looks up the name first. The property helpers read and write profile values
 * directly on the cached user object.
 */
namespace CRMSecurityProvider.Sources.Caches
{
  using System;
  using System.Collections.Generic;

  using Configuration;

  using Sitecore.Caching;
  using Sitecore.Reflection;

  public class UserCache : CustomCache
  {
    internal UserCache(string key, long size)
      : base(key, size)
    {
    }

    public void Add(CRMUser user)
    {
      // Both entries share one expiry time, so the name link and the user object lapse together.
      var absoluteExpiration = DateTime.UtcNow.Add(Settings.UserCacheLifetime);

      this.InnerCache.Add(user.Name, user.ID, TypeUtil.SizeOfGuid(), absoluteExpiration);
      this.InnerCache.Add(user.ID.ToString(), user, user.GetDataLength(), absoluteExpiration);
    }

    public CRMUser Get(string userName)
    {
      var userKey = this.InnerCache.GetValue(userName);
      if (userKey != null)
      {
        return this.Get((Guid)userKey);
      }

      return null;
    }

    public CRMUser Get(Guid userId)
    {
      if (this.InnerCache.ContainsKey(userId.ToString()))
      {
        return this.InnerCache[userId.ToString()] as CRMUser;
      }

      return null;
    }

    /// <summary>
    /// Does nothing when the user isn't cached, so values are only applied to an object already in
    /// the cache.
    /// </summary>
    internal void SetProperties<T>(string userName, IDictionary<string, T> properties) where T : class
    {
      var user = this.Get(userName);

      if (user != null)
      {
        foreach (var property in properties)
        {
          user.SetPropertyValue(property.Key, property.Value);
        }
      }
    }

    /// <summary>
    /// Returns an empty dictionary when the user isn't cached, and a property whose value isn't a T
    /// is stored as null.
    /// </summary>
    internal IDictionary<string, T> GetProperties<T>(string userName) where T : class
    {
      var user = this.Get(userName);

      var properties = new Dictionary<string, T>();
      if (user != null)
      {
        foreach (var key in user.ProfilePropertyNames)
        {
          properties.Add(key, user.GetProperty(key) as T);
        }
      }

      return properties;
    }

    public void Remove(string userName)
    {
      // The name entry holds the ID, whose string form is the key of the user object entry, so
      // that entry is removed first.
      var userKey = this.InnerCache[userName];
      if (userKey != null)
      {
        this.InnerCache.Remove(userKey.ToString());
      }

      this.InnerCache.Remove(userName);
    }

    public void Remove(Guid userId)
    {
      var user = this.Get(userId);

      if (user != null)
      {
        this.Remove(user.Name);
      }
    }

    internal T GetCustom<T>(string userName) where T : class
    {
      if (this.InnerCache.ContainsKey(userName))
      {
        return (T)this.InnerCache[userName];
      }

      return default(T);
    }

    internal void SetCustom<T>(string userName, T value, int length)
    {
      this.InnerCache.Add(userName, value, length);
    }
  }
}

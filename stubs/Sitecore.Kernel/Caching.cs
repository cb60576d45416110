// A stand-in for the host platform's kernel API: a plain in-memory cache with absolute expiry.
namespace Sitecore.Caching
{
  using System;
  using System.Collections.Generic;

  /// <summary>
  /// Stand-in for the kernel's cache: keyed entries, each optionally expiring at a UTC instant.
  /// Sizes are accepted and ignored.
  /// </summary>
  public class Cache
  {
    private readonly Dictionary<string, KeyValuePair<object, DateTime>> entries = new Dictionary<string, KeyValuePair<object, DateTime>>();

    public object this[string key]
    {
      get
      {
        return this.GetValue(key);
      }
    }

    public void Add(string key, object data, long dataLength, DateTime absoluteExpiration)
    {
      lock (this.entries)
      {
        this.entries[key] = new KeyValuePair<object, DateTime>(data, absoluteExpiration);
      }
    }

    public void Add(string key, object data, long dataLength)
    {
      this.Add(key, data, dataLength, DateTime.MaxValue);
    }

    public void Remove(string key)
    {
      lock (this.entries)
      {
        this.entries.Remove(key);
      }
    }

    public void Clear()
    {
      lock (this.entries)
      {
        this.entries.Clear();
      }
    }

    public bool ContainsKey(string key)
    {
      lock (this.entries)
      {
        KeyValuePair<object, DateTime> entry;
        if (!this.entries.TryGetValue(key, out entry))
        {
          return false;
        }

        if (entry.Value <= DateTime.UtcNow)
        {
          this.entries.Remove(key);
          return false;
        }

        return true;
      }
    }

    public object GetValue(string key)
    {
      lock (this.entries)
      {
        return this.ContainsKey(key) ? this.entries[key].Key : null;
      }
    }
  }

  /// <summary>
  /// Stand-in for the kernel's base of named caches.
  /// </summary>
  public abstract class CustomCache
  {
    protected CustomCache(string name, long maxSize)
    {
      this.InnerCache = new Cache();
    }

    protected Cache InnerCache { get; private set; }
  }
}

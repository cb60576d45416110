/*
 * Tests for the string and user caches. One test checks that a string entry expires and that
 * adding the same key again restarts its lifetime. Another checks that users are found and removed
 * by name or by ID. A third checks that profile properties set through the cache reach the cached
 * user object.
 */
namespace CRMSecurityProvider.Tests
{
  using System;
  using System.Collections.Generic;
  using System.Threading;

  using CRMSecurityProvider.Sources.Caches;

  using Xunit;

  public class CacheTests
  {
    [Fact]
    public void StringCacheEntryExpiresAndASecondAddRestartsItsLifetime()
    {
      // With a 3 s lifetime, the entry added at 0 s is replaced at about 2 s. If that restarts the
      // lifetime, the entry lives to about 5 s, so the read at about 4 s sees the new value and
      // the read at about 6 s gets null.
      var cache = new StringCache("test", 1000, TimeSpan.FromSeconds(3));
      cache.Add("role", "a|b");
      Thread.Sleep(2000);
      cache.Add("role", "a|b|c");
      Thread.Sleep(2000);
      Assert.Equal("a|b|c", cache.Get("role"));
      Thread.Sleep(2000);
      Assert.Null(cache.Get("role"));
    }

    [Fact]
    public void UserCacheFindsByNameAndIdAndRemovesBoth()
    {
      var cache = new UserCache("test", 1000);
      var first = NewUser("first");
      var second = NewUser("second");
      cache.Add(first);
      cache.Add(second);

      Assert.Same(first, cache.Get("first"));
      Assert.Same(first, cache.Get(first.ID));

      // One user is removed by name and the other by ID, and each removal must clear both its name
      // and ID lookups.
      cache.Remove("first");
      cache.Remove(second.ID);
      Assert.Null(cache.Get("first"));
      Assert.Null(cache.Get(first.ID));
      Assert.Null(cache.Get("second"));
      Assert.Null(cache.Get(second.ID));
    }

    [Fact]
    public void UserCacheProfileLandsOnTheCachedUser()
    {
      var cache = new UserCache("test", 1000);
      var user = NewUser("user");
      cache.Add(user);

      cache.SetProperties("user", new Dictionary<string, string> { { "firstname", "Ann" } });
      // The test expects the profile to land on the same CRMUser instance the caller added, and an
      // unknown name to give an empty dictionary rather than null.
      Assert.Equal("Ann", user.GetProperty("firstname"));
      Assert.Equal("Ann", cache.GetProperties<string>("user")["firstname"]);
      Assert.Empty(cache.GetProperties<string>("nobody"));
    }

    private static CRMUser NewUser(string name)
    {
      return new CRMUser(name, Guid.NewGuid(), name + "@example.com", null, string.Empty, true, false, DateTime.Now, DateTime.MinValue, DateTime.MinValue, DateTime.MinValue, DateTime.MinValue);
    }
  }
}

/*
 * Keeps CRMRole objects in a CustomCache keyed by role name. Each entry is charged the size of its
 * name plus one GUID, and it expires at the current UTC time plus RoleCacheLifetime, which is read
 * again on every Add.
 */
namespace CRMSecurityProvider.Sources.Caches
{
  using System;

  using Configuration;

  using Sitecore.Caching;
  using Sitecore.Reflection;

  /// <summary>
  /// Role name to role cache whose entries expire after Settings.RoleCacheLifetime.
  /// </summary>
  public class RoleCache : CustomCache
  {
    internal RoleCache(string name, long size)
      : base(name, size)
    {
    }

    public void Add(CRMRole role)
    {
      this.InnerCache.Add(role.Name, role, TypeUtil.SizeOfString(role.Name) + TypeUtil.SizeOfGuid(), DateTime.UtcNow.Add(Settings.RoleCacheLifetime));
    }

    public CRMRole Get(string roleName)
    {
      return this.InnerCache[roleName] as CRMRole;
    }

    public void Remove(string roleName)
    {
      this.InnerCache.Remove(roleName);
    }
  }
}

/*
 * Forms the shared front of the CRM wrappers. Single-user and single-role lookups check a cache
 * first, then fall back to the abstract ...FromCrm members a subclass supplies, and store any hit.
 * Paged searches pair a count query for totalRecords with a separate page query. Membership
 * changes first turn names into CRMUser and CRMRole lists, then hand those lists to the protected
 * overloads. The constructor creates every cache per instance, sized and timed from the static
 * Settings as they stand at that moment.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CRMSecurityProvider.Configuration;
using CRMSecurityProvider.Sources.Caches;

namespace CRMSecurityProvider.Service
{
  /// <summary>
  /// The base of the CRM service wrappers: holds the connection settings and the caches, and
  /// hands the public calls on to the version-specific members.
  /// </summary>
  public abstract class CrmServiceWrapperBase
  {
    #region Constructor
    protected CrmServiceWrapperBase(ConfigurationSettings settings)
    {
      this.Settings = settings;

      // Inside this class the name Settings resolves to the property, so the static class has to
      // be reached through its global-qualified name. Its size and membership lifetime are read
      // only here; later changes don't resize this instance's caches.
      long size = global::CRMSecurityProvider.Configuration.Settings.CacheSize;
      TimeSpan membershipLifetime = global::CRMSecurityProvider.Configuration.Settings.RoleCacheLifetime;
      this.RoleCache = new RoleCache("CRM roles", size);
      this.UserCache = new UserCache("CRM users", size);
      this.MembersCache = new StringCache("CRM role members", size, membershipLifetime);
      this.MemberOfCache = new StringCache("CRM user roles", size, membershipLifetime);
      // Hashtable.Synchronized serializes each single call, but a read followed by an add is still
      // two separate steps.
      this.MetadataCache = Hashtable.Synchronized(new Hashtable());
    }
    #endregion

    #region Properties
    protected ConfigurationSettings Settings { get; private set; }

    protected RoleCache RoleCache { get; private set; }

    protected UserCache UserCache { get; private set; }

    /// <summary>
    /// Role name to its member names joined with '|'.
    /// </summary>
    protected StringCache MembersCache { get; private set; }

    /// <summary>
    /// User name to its role names joined with '|'.
    /// </summary>
    protected StringCache MemberOfCache { get; private set; }

    /// <summary>
    /// Contact attribute name to its ContactAttribute.
    /// </summary>
    protected Hashtable MetadataCache { get; private set; }
    #endregion

    #region Public members
    public abstract bool CreateContactAttribute(string attributeName, SupportedTypes attributeType, bool throwIfExists);

    public abstract bool CreateRole(string roleName);

    public abstract CRMUser CreateUser(string userName, string email, bool isApproved, Guid providerUserKey);

    public abstract bool DeactivateRole(string roleName);

    public abstract bool DeactivateUser(string userName);

    public abstract IEnumerable<string> GetRolesForUser(string userName);

    public abstract IEnumerable<string> GetUsersInRole(string roleName);

    public abstract bool IsOnline();

    public abstract bool IsUserInRole(string userName, string roleName);

    public abstract bool UpdateUserProperties(string userName, IDictionary<string, object> properties);

    public abstract SupportedTypes GetPropertyType(string propertyName);

    /// <summary>
    /// A miss in CRM is not cached, so asking for an unknown name queries CRM again on every call.
    /// </summary>
    public CRMUser GetUser(string userName)
    {
      CRMUser user = this.UserCache.Get(userName);
      if (user == null)
      {
        user = this.GetUserFromCrm(userName);
        if (user != null)
        {
          this.UserCache.Add(user);
        }
      }

      return user;
    }

    /// <summary>
    /// Works the same as the name lookup, but by contact ID, using the user cache's GUID key.
    /// </summary>
    public CRMUser GetUser(Guid userId)
    {
      CRMUser user = this.UserCache.Get(userId);
      if (user == null)
      {
        user = this.GetUserFromCrm(userId);
        if (user != null)
        {
          this.UserCache.Add(user);
        }
      }

      return user;
    }

    public CRMRole GetRole(string roleName)
    {
      CRMRole role = this.RoleCache.Get(roleName);
      if (role == null)
      {
        role = this.GetRoleFromCrm(roleName);
        if (role != null)
        {
          this.RoleCache.Add(role);
        }
      }

      return role;
    }

    /// <summary>
    /// Roles listed here bypass the role cache and are not added to it.
    /// </summary>
    public IEnumerable<CRMRole> GetAllRoles()
    {
      return this.GetAllRolesFromCrm();
    }

    public IEnumerable<CRMUser> GetAllUsers(int pageIndex, int pageSize, out int totalRecords)
    {
      // Passing null for both the pattern and the key counts every user. The count and the page
      // are two separate server calls.
      totalRecords = this.GetUsersNumber(null, null);
      return this.GetAllUsersFromCrm(pageIndex, pageSize);
    }

    public IEnumerable<CRMUser> FindUsersByEmail(string emailToMatch, int pageIndex, int pageSize, out int totalRecords)
    {
      // The count always filters on emailaddress1, whatever UniqueKeyProperty is set to; the name
      // search below counts on the configured key instead.
      totalRecords = this.GetUsersNumber(emailToMatch, "emailaddress1");
      return this.FindUsersInCrmByEmail(emailToMatch, pageIndex, pageSize);
    }

    public IEnumerable<CRMUser> FindUsersByName(string userNameToMatch, int pageIndex, int pageSize, out int totalRecords)
    {
      totalRecords = this.GetUsersNumber(userNameToMatch, this.Settings.UniqueKeyProperty);
      return this.FindUsersInCrmByName(userNameToMatch, pageIndex, pageSize);
    }

    public void AddUsersToRoles(string[] userNames, string[] roleNames)
    {
      // ToList runs both name lookups to completion before the membership change starts, so the
      // overload receives finished lists rather than deferred queries.
      this.AddUsersToRoles(this.GetUsersFromCrm(userNames).ToList(), this.GetRolesFromCrm(roleNames).ToList());
    }

    public void RemoveUsersFromRoles(string[] userNames, string[] roleNames)
    {
      this.RemoveUsersFromRoles(this.GetUsersFromCrm(userNames).ToList(), this.GetRolesFromCrm(roleNames).ToList());
    }
    #endregion

    #region Protected members
    protected abstract IEnumerable<CRMUser> FindUsersInCrmByEmail(string userEmailToMatch, int pageIndex, int pageSize);

    protected abstract IEnumerable<CRMUser> FindUsersInCrmByName(string userNameToMatch, int pageIndex, int pageSize);

    protected abstract IEnumerable<CRMRole> GetAllRolesFromCrm();

    protected abstract IEnumerable<CRMUser> GetAllUsersFromCrm(int pageIndex, int pageSize);

    protected abstract CRMRole GetRoleFromCrm(string roleName);

    protected abstract IEnumerable<CRMRole> GetRolesFromCrm(IEnumerable<string> roleNames);

    protected abstract CRMUser GetUserFromCrm(string userName);

    protected abstract CRMUser GetUserFromCrm(Guid userId);

    protected abstract IEnumerable<CRMUser> GetUsersFromCrm(IEnumerable<string> userNames);

    protected abstract int GetUsersNumber(string userNameToMatch, string keyToCheck);

    protected abstract void AddUsersToRoles(IEnumerable<CRMUser> users, IEnumerable<CRMRole> roles);

    protected abstract void RemoveUsersFromRoles(IEnumerable<CRMUser> users, IEnumerable<CRMRole> roles);

    /// <summary>
    /// Splits the full name as CreateUser does: the first word to firstname, the rest to
    /// lastname. The fullname itself is taken out, since CRM computes it.
    /// </summary>
    protected void ProcessFullNameProperty(string fullName, IDictionary<string, object> properties)
    {
      // Worked example: "one two  three" splits into [one, two, three], because empty entries are
      // dropped. That gives firstname "one" and lastname "two three". A null or blank name gives
      // no words, and neither key is set.
      List<string> words = new List<string>((fullName ?? String.Empty).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
      if (words.Count > 0)
      {
        properties["firstname"] = words[0];
      }

      if (words.Count > 1)
      {
        properties["lastname"] = string.Join(" ", words.GetRange(1, words.Count - 1).ToArray());
      }

      // fullname is removed even when no words were found, so any firstname or lastname already in
      // the dictionary is then left as it was.
      properties.Remove("fullname");
    }
    #endregion
  }
}

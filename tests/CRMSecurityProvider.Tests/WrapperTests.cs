/*
 * Runs CrmServiceV3Wrapper over HTTP against a local CrmServer and checks each of its jobs:
 * connectivity, creating and finding users and roles, paging, pattern search, memberships, profile
 * updates, attribute types and deactivation. Each test gets its own server on a free loopback
 * port, started in the constructor and stopped in Dispose. xUnit makes a new class instance per
 * test, so data does not carry over between tests. Wrappers come from the Wrapper helper, and
 * several tests read back through a second wrapper what the first one wrote.
 */
namespace CRMSecurityProvider.Tests
{
  using System;
  using System.Collections.Generic;
  using System.Configuration.Provider;
  using System.Linq;
  using System.Net;
  using System.Net.Sockets;

  using CRMSecurityProvider.Configuration;
  using CRMSecurityProvider.Service;

  using CrmStandIn;

  using Xunit;

  /// <summary>
  /// Every job of CrmServiceV3Wrapper, run against the CRM stand-in on a free loopback port.
  /// </summary>
  public class WrapperTests : IDisposable
  {
    /// <summary>
    /// Base address of this test's server; the trailing slash lets the service paths be appended
    /// directly.
    /// </summary>
    private readonly string prefix;

    private readonly CrmServer server;

    /// <summary>
    /// Port 0 makes the operating system pick a free port. The probe is stopped at once so the
    /// server can bind that port itself, with the same login and password the Wrapper helper uses
    /// by default.
    /// </summary>
    public WrapperTests()
    {
      var probe = new TcpListener(IPAddress.Loopback, 0);
      probe.Start();
      this.prefix = string.Format("http://127.0.0.1:{0}/", ((IPEndPoint)probe.LocalEndpoint).Port);
      probe.Stop();
      this.server = new CrmServer(this.prefix, @"CORP\admin", "secret");
      this.server.Start();
    }

    public void Dispose()
    {
      this.server.Dispose();
    }

    [Fact]
    public void IsOnlineOnlyWithTheRightPassword()
    {
      // Only the password differs between the two wrappers, so the false result comes from the
      // credentials alone.
      Assert.True(this.Wrapper().IsOnline());
      Assert.False(this.Wrapper(password: "wrong").IsOnline());
    }

    [Fact]
    public void CreatedRoleAndUserAreFoundByANewWrapper()
    {
      // The role and user are read back through other wrapper instances, and the created ID must
      // match both the lookup by name and the lookup by ID.
      var wrapper = this.Wrapper();
      Assert.True(wrapper.CreateRole("Editors"));
      var created = wrapper.CreateUser("ann@example.com", "ann@example.com", true, Guid.Empty);
      Assert.NotNull(created);

      var fresh = this.Wrapper();
      Assert.NotEqual(Guid.Empty, fresh.GetRole("Editors").ID);
      Assert.Equal(created.ID, fresh.GetUser("ann@example.com").ID);
      Assert.Equal("ann@example.com", this.Wrapper().GetUser(created.ID).Name);
    }

    [Fact]
    public void FullNameUserIsSplitAndFoundByItsFullName()
    {
      // With fullname as the unique key, the key passed in is expected back as the ID. The
      // double-spaced name should split into the first word as first name and the rest,
      // single-spaced, as last name, so the single-spaced full name finds it.
      var key = Guid.NewGuid();
      Assert.Equal(key, this.Wrapper("fullname").CreateUser("Mary Ann  Smith", "mary@example.com", true, key).ID);

      var user = this.Wrapper("fullname").GetUser("Mary Ann Smith");
      Assert.Equal(key, user.ID);
      Assert.Equal("Mary", user.GetProperty("firstname"));
      Assert.Equal("Ann Smith", user.GetProperty("lastname"));
      Assert.Equal("mary@example.com", user.Email);
    }

    [Fact]
    public void ListsRolesAndPagesUsers()
    {
      var wrapper = this.Wrapper();
      wrapper.CreateRole("A");
      wrapper.CreateRole("B");
      // The deactivated role must drop out of GetAllRoles.
      wrapper.DeactivateRole("B");
      Assert.Equal(new[] { "A" }, wrapper.GetAllRoles().Select(role => role.Name));

      this.CreateUsers(wrapper, "u1@x.com", "u2@x.com", "u3@x.com");
      int total;
      // Page index 1 with page size 2 over three users leaves only the third user, while total
      // still counts all three.
      Assert.Equal(new[] { "u3@x.com" }, wrapper.GetAllUsers(1, 2, out total).Select(user => user.Name));
      Assert.Equal(3, total);
    }

    [Fact]
    public void FindsUsersByLikePatterns()
    {
      var wrapper = this.Wrapper();
      this.CreateUsers(wrapper, "ann@a.com", "bob@a.com", "cid@b.com");
      int total;
      // % matches any run and _ one character. "%@A.com" is expected to match both a.com users
      // regardless of case, so total is 2 while page 0 of size 1 returns one.
      Assert.Equal(new[] { "ann@a.com" }, wrapper.FindUsersByEmail("%@A.com", 0, 1, out total).Select(user => user.Name));
      Assert.Equal(2, total);
      Assert.Equal(new[] { "bob@a.com" }, wrapper.FindUsersByName("_o%", 0, 10, out total).Select(user => user.Name));
      Assert.Equal(1, total);
    }

    [Fact]
    public void MembershipsAreAddedReadAndRemoved()
    {
      var wrapper = this.Wrapper();
      wrapper.CreateRole("Editors");
      wrapper.CreateRole("Authors");
      string[] users = { "u1@x.com", "u2@x.com", "u3@x.com" };
      this.CreateUsers(wrapper, users);

      wrapper.AddUsersToRoles(users, new[] { "Editors", "Authors" });
      Assert.Equal(new[] { "Authors", "Editors" }, wrapper.GetRolesForUser("u1@x.com").OrderBy(name => name));
      Assert.Equal(users, wrapper.GetUsersInRole("Editors").OrderBy(name => name));
      Assert.True(wrapper.IsUserInRole("u2@x.com", "Editors"));

      // Removing one user from one role must leave that user's other role and the other members
      // untouched.
      wrapper.RemoveUsersFromRoles(new[] { "u1@x.com" }, new[] { "Editors" });
      Assert.Equal(new[] { "Authors" }, wrapper.GetRolesForUser("u1@x.com"));
      Assert.Equal(new[] { "u2@x.com", "u3@x.com" }, wrapper.GetUsersInRole("Editors").OrderBy(name => name));
      Assert.False(wrapper.IsUserInRole("u1@x.com", "Editors"));
    }

    [Fact]
    public void UpdatedPropertiesReachTheCacheAndTheServer()
    {
      var wrapper = this.Wrapper();
      this.CreateUsers(wrapper, "ann@x.com");
      var birthdate = new DateTime(1980, 5, 17, 10, 30, 0);
      // Values arrive as mixed types. True reads back as "1", the string "3" as the number 3, and
      // the full name as separate first and last names.
      var properties = new Dictionary<string, object>
      {
        { "fullname", "Ann Lee" }, { "donotphone", true }, { "birthdate", birthdate }, { "numberofchildren", "3" }, { "gendercode", "Female" }
      };
      Assert.True(wrapper.UpdateUserProperties("ann@x.com", properties));

      // The writing wrapper and a new one are both checked, so both what the writer holds and what
      // the server stored must agree.
      foreach (var user in new[] { wrapper.GetUser("ann@x.com"), this.Wrapper().GetUser("ann@x.com") })
      {
        Assert.Equal("Ann", user.GetProperty("firstname"));
        Assert.Equal("Lee", user.GetProperty("lastname"));
        Assert.Equal("1", user.GetProperty("donotphone"));
        Assert.Equal(birthdate, user.GetProperty("birthdate"));
        Assert.Equal(3, user.GetProperty("numberofchildren"));
        Assert.Equal("Female", user.GetProperty("gendercode"));
      }

      Assert.Equal("Ann Lee", this.Wrapper().GetUser("ann@x.com").GetProperty("fullname"));
    }

    [Fact]
    public void UnknownPicklistLabelIsLeftOut()
    {
      var wrapper = this.Wrapper();
      this.CreateUsers(wrapper, "ann@x.com");
      // An unknown picklist label is dropped without failing the update, and the other property is
      // still saved.
      Assert.True(wrapper.UpdateUserProperties("ann@x.com", new Dictionary<string, object> { { "gendercode", "Other" }, { "lastname", "Lee" } }));
      var user = this.Wrapper().GetUser("ann@x.com");
      Assert.Null(user.GetProperty("gendercode"));
      Assert.Equal("Lee", user.GetProperty("lastname"));
    }

    [Fact]
    public void PropertyTypesMapToSupportedTypes()
    {
      var wrapper = this.Wrapper();
      Assert.Equal(SupportedTypes.String, wrapper.GetPropertyType("description"));
      Assert.Equal(SupportedTypes.CrmBoolean, wrapper.GetPropertyType("donotphone"));
      Assert.Equal(SupportedTypes.CrmDateTime, wrapper.GetPropertyType("birthdate"));
      Assert.Equal(SupportedTypes.CrmFloat, wrapper.GetPropertyType("address1_latitude"));
      Assert.Equal(SupportedTypes.CrmMoney, wrapper.GetPropertyType("creditlimit"));
      Assert.Equal(SupportedTypes.CrmNumber, wrapper.GetPropertyType("numberofchildren"));
      Assert.Equal(SupportedTypes.Picklist, wrapper.GetPropertyType("gendercode"));
      Assert.Equal(2, wrapper.MetadataOptions("gendercode")["Female"]);
      // A known attribute outside the mapping and an unknown name are both expected to throw
      // ProviderException.
      Assert.Throws<ProviderException>(() => wrapper.GetPropertyType("parentcustomerid"));
      Assert.Throws<ProviderException>(() => wrapper.GetPropertyType("nosuchattribute"));
    }

    [Fact]
    public void DeactivatedUserAndRoleAreGone()
    {
      var wrapper = this.Wrapper();
      wrapper.CreateRole("Editors");
      this.CreateUsers(wrapper, "ann@x.com", "bob@x.com");
      wrapper.AddUsersToRoles(new[] { "ann@x.com", "bob@x.com" }, new[] { "Editors" });
      Assert.Equal(2, wrapper.GetUsersInRole("Editors").Count());

      // A deactivated user must vanish from lookup, role members, paged listings and their total.
      // The deactivated role must then vanish from lookup, listing and the remaining user's roles.
      Assert.True(wrapper.DeactivateUser("ann@x.com"));
      Assert.Null(wrapper.GetUser("ann@x.com"));
      Assert.Equal(new[] { "bob@x.com" }, wrapper.GetUsersInRole("Editors"));
      int total;
      Assert.Equal(new[] { "bob@x.com" }, wrapper.GetAllUsers(0, 10, out total).Select(user => user.Name));
      Assert.Equal(1, total);

      Assert.True(wrapper.DeactivateRole("Editors"));
      Assert.Null(wrapper.GetRole("Editors"));
      Assert.Empty(wrapper.GetAllRoles());
      Assert.Empty(wrapper.GetRolesForUser("bob@x.com"));
    }

    [Fact]
    public void CreatingAnAttributeIsRefused()
    {
      // Typed as the base class, so the call goes through CrmServiceWrapperBase's member, which
      // this wrapper must refuse.
      CrmServiceWrapperBase wrapper = this.Wrapper();
      Assert.Throws<NotSupportedException>(() => wrapper.CreateContactAttribute("sc_new", SupportedTypes.String, true));
    }

    [Fact]
    public void UnknownUserOrRoleGivesFailureValues()
    {
      var wrapper = this.Wrapper();
      wrapper.CreateRole("Editors");
      this.CreateUsers(wrapper, "ann@x.com");
      Assert.Null(wrapper.GetUser("nobody@x.com"));
      Assert.Null(wrapper.GetRole("Nobody"));
      Assert.False(wrapper.IsUserInRole("nobody@x.com", "Editors"));
      Assert.False(wrapper.IsUserInRole("ann@x.com", "Nobody"));
      Assert.Empty(wrapper.GetRolesForUser("nobody@x.com"));
      Assert.Empty(wrapper.GetUsersInRole("Nobody"));
      Assert.False(wrapper.DeactivateUser("nobody@x.com"));
      Assert.False(wrapper.DeactivateRole("Nobody"));
      Assert.False(wrapper.UpdateUserProperties("nobody@x.com", new Dictionary<string, object>()));
      // Creating a user whose unique key already exists returns null rather than throwing.
      Assert.Null(wrapper.CreateUser("ann@x.com", "ann@x.com", true, wrapper.GetUser("ann@x.com").ID));
    }

    [Fact]
    public void ServerDownGivesFailureValues()
    {
      // The server is stopped before the wrapper is made. Most calls then return false, null,
      // empty or a zero total, while GetPropertyType throws ProviderException.
      this.server.Dispose();
      var wrapper = this.Wrapper();
      int total;
      Assert.False(wrapper.IsOnline());
      Assert.False(wrapper.CreateRole("Editors"));
      Assert.Null(wrapper.CreateUser("ann@x.com", "ann@x.com", true, Guid.Empty));
      Assert.Null(wrapper.GetUser("ann@x.com"));
      Assert.Empty(wrapper.GetAllRoles());
      Assert.Empty(wrapper.GetAllUsers(0, 10, out total));
      Assert.Equal(0, total);
      Assert.Empty(wrapper.GetUsersInRole("Editors"));
      Assert.Throws<ProviderException>(() => wrapper.GetPropertyType("lastname"));
    }

    private TestWrapper Wrapper(string uniqueKeyProperty = "emailaddress1", string password = "secret")
    {
      // Both service URLs point at this test's server. FetchThrottlingPageSize is 2, fewer than
      // the three users some tests create.
      return new TestWrapper(new ConfigurationSettings
      {
        Url = this.prefix + "mscrmservices/2006/crmservice.asmx",
        MetadataUrl = this.prefix + "mscrmservices/2006/metadataservice.asmx",
        User = @"CORP\admin",
        Password = password,
        UniqueKeyProperty = uniqueKeyProperty,
        FetchThrottlingPageSize = 2
      });
    }

    private void CreateUsers(CrmServiceV3Wrapper wrapper, params string[] names)
    {
      foreach (var name in names)
      {
        // The name doubles as the email and Guid.Empty is passed as the key; each create must
        // return a user.
        Assert.NotNull(wrapper.CreateUser(name, name, true, Guid.Empty));
      }
    }

    /// <summary>
    /// Reads the cached picklist options, which the wrapper keeps protected.
    /// </summary>
    private class TestWrapper : CrmServiceV3Wrapper
    {
      public TestWrapper(ConfigurationSettings settings)
        : base(settings)
      {
      }

      public Dictionary<string, int> MetadataOptions(string propertyName)
      {
        // The cast throws InvalidCastException for cached entries that are not picklists, so this
        // only serves picklist properties.
        return ((PicklistContactAttribute)this.MetadataCache[propertyName]).Options;
      }
    }
  }
}

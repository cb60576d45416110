/*
 * Runs a short scenario against a CRM server. It builds a wrapper from three command-line
 * arguments, creates a role and two users, and puts both users in the role. It then queries
 * memberships, runs a paged e-mail search, writes a profile value and reads it back. Last, it
 * removes one user from the role and deactivates that user and the role. The order matters: each
 * printed result reads what the earlier steps wrote, through the wrapper's caches or the server.
 */
namespace CRMSecurityProvider.Example
{
  using System;
  using System.Collections.Generic;

  using CRMSecurityProvider.Configuration;
  using CRMSecurityProvider.Service;

  /// <summary>
  /// A caller's part: fills the settings, creates the wrapper and runs a short scenario.
  /// </summary>
  public static class Program
  {
    public static int Main(string[] args)
    {
      // Exactly three arguments are required; otherwise the usage line goes to standard error and
      // exit code 2 is returned before any connection is attempted.
      if (args.Length != 3)
      {
        Console.Error.WriteLine("Usage: Example.exe <CRM service base URL> <login> <password>");
        return 2;
      }

      // The base URL is concatenated as given, so it must end with "/" for the result to read
      // ".../mscrmservices/2006/crmservice.asmx". Users are keyed on emailaddress1, which is why
      // each user's name and e-mail are the same string below.
      var wrapper = new CrmServiceV3Wrapper(new ConfigurationSettings
      {
        Url = args[0] + "mscrmservices/2006/crmservice.asmx",
        MetadataUrl = args[0] + "mscrmservices/2006/metadataservice.asmx",
        User = args[1],
        Password = args[2],
        UniqueKeyProperty = "emailaddress1",
        FetchThrottlingPageSize = 50
      });

      Console.WriteLine("IsOnline: {0}", wrapper.IsOnline());
      Console.WriteLine("CreateRole(Editors): {0}", wrapper.CreateRole("Editors"));
      foreach (var name in new[] { "ann@example.com", "bob@example.com" })
      {
        var user = wrapper.CreateUser(name, name, true, Guid.Empty);
        // A null return from CreateUser is shown as "failed"; otherwise the contact's new ID is
        // printed.
        Console.WriteLine("CreateUser({0}): {1}", name, user == null ? "failed" : user.ID.ToString());
      }

      wrapper.AddUsersToRoles(new[] { "ann@example.com", "bob@example.com" }, new[] { "Editors" });
      Console.WriteLine("GetRolesForUser(ann@example.com): {0}", string.Join(", ", wrapper.GetRolesForUser("ann@example.com")));
      Console.WriteLine("GetUsersInRole(Editors): {0}", string.Join(", ", wrapper.GetUsersInRole("Editors")));
      Console.WriteLine("IsUserInRole(bob@example.com, Editors): {0}", wrapper.IsUserInRole("bob@example.com", "Editors"));

      int total;
      var found = new List<string>();
      // "%" is passed through as the match pattern. total receives the full match count from a
      // separate count query, while the loop sees only page 0 with at most 10 users, so the
      // printed list can be shorter than total.
      foreach (var user in wrapper.FindUsersByEmail("a%@example.com", 0, 10, out total))
      {
        found.Add(user.Name);
      }

      Console.WriteLine("FindUsersByEmail(a%@example.com): {0} of {1}", string.Join(", ", found), total);
      Console.WriteLine("UpdateUserProperties(ann@example.com, numberofchildren = 2): {0}", wrapper.UpdateUserProperties("ann@example.com", new Dictionary<string, object> { { "numberofchildren", 2 } }));
      Console.WriteLine("GetPropertyType(numberofchildren): {0}", wrapper.GetPropertyType("numberofchildren"));
      Console.WriteLine("numberofchildren of ann@example.com: {0}", wrapper.GetUser("ann@example.com").GetProperty("numberofchildren"));

      // Only bob is removed, so the next GetUsersInRole call shows the membership after this
      // change.
      wrapper.RemoveUsersFromRoles(new[] { "bob@example.com" }, new[] { "Editors" });
      Console.WriteLine("After removing bob, GetUsersInRole(Editors): {0}", string.Join(", ", wrapper.GetUsersInRole("Editors")));
      Console.WriteLine("DeactivateUser(bob@example.com): {0}", wrapper.DeactivateUser("bob@example.com"));
      Console.WriteLine("DeactivateRole(Editors): {0}", wrapper.DeactivateRole("Editors"));
      Console.WriteLine("GetRole(Editors) afterwards: {0}", wrapper.GetRole("Editors") == null ? "none" : "found");
      return 0;
    }
  }
}

/*
 * Turns a login with an optional domain prefix into credentials and names connection groups by
 * hashing a credential's fields.
 */
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace CRMSecurityProvider.Service
{
  internal class SecurityUtil
  {
    public static NetworkCredential CreateNetworkCredential(string login, string password)
    {
      // A leading backslash (index 0) gives no domain.
      if (login.IndexOf(@"\") > 0)
      {
        // Limit 2 keeps later backslashes in the user: "CORP\a\b" gives domain "CORP", user "a\b".
        string[] parts = login.Split(new[] {@"\"}, 2, System.StringSplitOptions.None);
        return new NetworkCredential(parts[1], password, parts[0]);
      }
      else
        return new NetworkCredential(login, password);
    }

    public static string GetConnectionGroupName(NetworkCredential credential)
    {
      // Equal credentials yield the same group name.
      string stringToHash = credential.UserName + credential.Password + credential.Domain;
      byte[] bytes = Encoding.UTF8.GetBytes(stringToHash);
      SHA1Managed sha1Hasher = new SHA1Managed();
      byte[] hashedBytes = sha1Hasher.ComputeHash(bytes);
      return Encoding.Default.GetString(hashedBytes);
    }
  }
}

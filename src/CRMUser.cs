/*
 * Holds one CRM contact as a user. The account fields are set once by the constructor and never
 * change. A mutable map of profile values sits beside them: it is filled through SetPropertyValue
 * and read through GetProperty and ProfilePropertyNames. GetDataLength combines both parts into a
 * size estimate.
 */
namespace CRMSecurityProvider
{
  using System;
  using System.Collections.Generic;

  /// <summary>
  /// A CRM contact seen as a user: its account details and the profile values read from CRM.
  /// </summary>
  public class CRMUser
  {
    /// <summary>
    /// The map uses the default case-sensitive key comparison, so "NumberOfChildren" and
    /// "numberofchildren" are separate entries.
    /// </summary>
    private readonly Dictionary<string, object> profileProperties = new Dictionary<string, object>();

    public CRMUser(string name, Guid id, string email, string passwordQuestion, string comment, bool isApproved, bool isLockedOut, DateTime creationDate, DateTime lastLoginDate, DateTime lastActivityDate, DateTime lastPasswordChangedDate, DateTime lastLockoutDate)
    {
      this.Name = name;
      this.ID = id;
      this.Email = email;
      this.PasswordQuestion = passwordQuestion;
      this.Comment = comment;
      this.IsApproved = isApproved;
      this.IsLockedOut = isLockedOut;
      this.CreationDate = creationDate;
      this.LastLoginDate = lastLoginDate;
      this.LastActivityDate = lastActivityDate;
      this.LastPasswordChangedDate = lastPasswordChangedDate;
      this.LastLockoutDate = lastLockoutDate;
    }

    public string Name { get; private set; }

    public Guid ID { get; private set; }

    public string Email { get; private set; }

    public string PasswordQuestion { get; private set; }

    public string Comment { get; private set; }

    public bool IsApproved { get; private set; }

    public bool IsLockedOut { get; private set; }

    public DateTime CreationDate { get; private set; }

    public DateTime LastLoginDate { get; private set; }

    public DateTime LastActivityDate { get; private set; }

    public DateTime LastPasswordChangedDate { get; private set; }

    public DateTime LastLockoutDate { get; private set; }

    public IEnumerable<string> ProfilePropertyNames
    {
      get
      {
        return this.profileProperties.Keys;
      }
    }

    public object GetProperty(string propertyName)
    {
      object value;
      // A missing name and a stored null value both come back as null, so callers can't tell the
      // two apart.
      return this.profileProperties.TryGetValue(propertyName, out value) ? value : null;
    }

    public void SetPropertyValue(string propertyName, object value)
    {
      // The indexer adds a new name or overwrites an existing one, so setting a value twice keeps
      // only the last one.
      this.profileProperties[propertyName] = value;
    }

    /// <summary>
    /// Estimates the size in bytes: the strings at two bytes a character, fixed amounts for the
    /// key, flags and dates, and the profile's names and values.
    /// </summary>
    public long GetDataLength()
    {
      // Worked example: a 3-character name, a 15-character e-mail, and a null question and comment
      // give 2 * (3 + 15 + 0 + 0) = 36, plus 16 + 2 + 40 = 94 bytes.
      long length = 2 * ((this.Name ?? string.Empty).Length + (this.Email ?? string.Empty).Length + (this.PasswordQuestion ?? string.Empty).Length + (this.Comment ?? string.Empty).Length) + 16 + 2 + 40;
      foreach (var property in this.profileProperties)
      {
        // Each value is measured by its ToString text, and a null value counts as empty. For
        // example, "numberofchildren" (16 characters) holding 2 adds 2 * (16 + 1) = 34.
        length += 2 * (property.Key.Length + (property.Value ?? string.Empty).ToString().Length);
      }

      return length;
    }
  }
}

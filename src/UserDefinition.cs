/*
 * Holds a read-only snapshot of a membership user's fields so it can be stored in a Sitecore
 * cache. The two explicit conversions copy every field from a CRMMembershipUser or a
 * MembershipUser into the constructor. The constructor also fixes the size the cache charges for
 * the entry.
 */
namespace CRMSecurityProvider
{
  using System;
  using System.Web.Security;

  using Sitecore.Caching;

  public class UserDefinition : ICacheable
  {
    private readonly int dataLength;

    public event DataLengthChangedDelegate DataLengthChanged;

    #region Properties

    public string ProviderName { get; private set; }

    public string UserName { get; private set; }

    public object ProviderUserKey { get; private set; }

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

    #endregion
    
    public UserDefinition(string providerName, string userName, object providerUserKey, string email, string passwordQuestion, string comment, bool isApproved, bool isLockedOut, DateTime creationDate, DateTime lastLoginDate, DateTime lastActivityDate, DateTime lastPasswordChangedDate, DateTime lastLockoutDate)
    {
      // Entries start out cacheable, and the public setter can turn that off later.
      this.Cacheable = true;
      this.ProviderName = providerName;
      this.UserName = userName;
      this.ProviderUserKey = providerUserKey;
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

      // The size is worked out once from string lengths plus fixed amounts and never changes,
      // because every property is set only here. providerName and userName must be non-null, while
      // a null email, question or comment counts as zero. For example, provider "CRM" and user
      // "user1" with no email, question or comment give 3 + 5 + 22 + 0 + 0 + 0 + 2 + 40 + 8 = 80.
      this.dataLength = providerName.Length + userName.Length + 22 +
                              (email ?? string.Empty).Length + (passwordQuestion ?? string.Empty).Length + (comment ?? string.Empty).Length + 2 + 40 + 8;
    }

    public static explicit operator UserDefinition(CRMMembershipUser user)
    {
      return new UserDefinition(user.ProviderName, user.UserName, user.ProviderUserKey, user.Email, user.PasswordQuestion, user.Comment, user.IsApproved, user.IsLockedOut, user.CreationDate, user.LastLoginDate, user.LastActivityDate, user.LastPasswordChangedDate, user.LastLockoutDate);
    }

    public static explicit operator UserDefinition(MembershipUser user)
    {
      return new UserDefinition(user.ProviderName, user.UserName, user.ProviderUserKey, user.Email, user.PasswordQuestion, user.Comment, user.IsApproved, user.IsLockedOut, user.CreationDate, user.LastLoginDate, user.LastActivityDate, user.LastPasswordChangedDate, user.LastLockoutDate);
    }

    public long GetDataLength()
    {
      return this.dataLength;
    }

    public bool Cacheable { get; set; }

    /// <summary>
    /// This is always true, because no member changes the fields after construction.
    /// </summary>
    public bool Immutable
    {
      get
      {
        return true;
      }
    }
  }
}

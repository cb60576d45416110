namespace CRMSecurityProvider.Tests
{
  using CRMSecurityProvider.Service;

  using Xunit;

  public class SecurityUtilTests
  {
    [Fact]
    public void DomainLoginSplitsAtTheFirstBackslashOnly()
    {
      // Only the first backslash separates domain from user, so the rest of the login stays in the
      // user name.
      var credential = SecurityUtil.CreateNetworkCredential(@"CORP\ann\x", "secret");
      Assert.Equal("CORP", credential.Domain);
      Assert.Equal(@"ann\x", credential.UserName);

      // With a leading backslash, the test expects an empty domain and the whole login kept as the
      // user name.
      credential = SecurityUtil.CreateNetworkCredential(@"\ann", "secret");
      Assert.Equal(string.Empty, credential.Domain);
      Assert.Equal(@"\ann", credential.UserName);
    }

    [Fact]
    public void ConnectionGroupNameFollowsTheCredentials()
    {
      var ann = SecurityUtil.GetConnectionGroupName(SecurityUtil.CreateNetworkCredential(@"CORP\ann", "secret"));
      Assert.Equal(ann, SecurityUtil.GetConnectionGroupName(SecurityUtil.CreateNetworkCredential(@"CORP\ann", "secret")));
      Assert.NotEqual(ann, SecurityUtil.GetConnectionGroupName(SecurityUtil.CreateNetworkCredential(@"CORP\ann", "other")));
      Assert.NotEqual(ann, SecurityUtil.GetConnectionGroupName(SecurityUtil.CreateNetworkCredential(@"CORP\bob", "secret")));
    }
  }
}

namespace CRMSecurityProvider
{
  using System;

  /// <summary>
  /// An active marketing list seen as a role.
  /// </summary>
  public class CRMRole
  {
    public CRMRole(string name, Guid id)
    {
      this.Name = name;
      this.ID = id;
    }

    public string Name { get; private set; }

    public Guid ID { get; private set; }
  }
}

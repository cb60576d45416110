namespace CRMSecurityProvider
{
  using System.Collections.Generic;

  /// <summary>
  /// The cached metadata of a contact attribute: its type.
  /// </summary>
  public class ContactAttribute
  {
    public ContactAttribute(SupportedTypes type)
    {
      this.Type = type;
    }

    public SupportedTypes Type { get; private set; }
  }

  /// <summary>
  /// The cached metadata of a picklist attribute: its type and its options, label to value.
  /// </summary>
  public class PicklistContactAttribute : ContactAttribute
  {
    public PicklistContactAttribute(SupportedTypes type, Dictionary<string, int> options)
      : base(type)
    {
      this.Options = options;
    }

    public Dictionary<string, int> Options { get; private set; }
  }
}

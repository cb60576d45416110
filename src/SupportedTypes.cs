namespace CRMSecurityProvider
{
  /// <summary>
  /// The contact attribute types that can hold profile values.
  /// </summary>
  public enum SupportedTypes
  {
    String,
    CrmBoolean,
    CrmDateTime,
    CrmFloat,
    CrmMoney,
    CrmNumber,
    Picklist
  }
}

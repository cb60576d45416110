namespace CRMSecurityProvider.Utils
{
  using System.Linq;

  using crm.webservice;

  public static class PropertyExtensions
  {
    /// <summary>
    /// Returns the property of that name, or null.
    /// </summary>
    public static Property ByName(this Property[] properties, string name)
    {
      return properties.FirstOrDefault(property => property.Name == name);
    }
  }
}

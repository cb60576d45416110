/*
 * Provides the SOAP client for the CRM 2006 web service and factory methods that set up both this
 * client and the metadata client. GetActive configures a client through Prepare, then probes the
 * server with a WhoAmIRequest, so callers get either a client that has answered or null.
 * GetActiveMetadata applies the same settings without probing. Each operation is one Invoke call
 * under its SOAP action, and every one sends CallerIdValue as a SOAP header; the header is left
 * out while that field is null.
 */
namespace CRMSecurityProvider.crm.webservice {
    using System;
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    using CRMSecurityProvider.Configuration;
    using CRMSecurityProvider.Service;
    using CRMSecurityProvider.Utils;
    
    
    /// <remarks/>
    [System.Web.Services.WebServiceBindingAttribute(Name="CrmServiceSoap", Namespace="http://schemas.microsoft.com/crm/2006/WebServices")]
    public class CrmService : System.Web.Services.Protocols.SoapHttpClientProtocol, ICrmService {
        
        /// <remarks/>
        public CallerId CallerIdValue;
        
        /// <summary>
        /// Returns a service at the settings' URL that has answered a WhoAmIRequest, or null when
        /// the server can't be reached or refuses the login.
        /// </summary>
        public static ICrmService GetActive(ConfigurationSettings settings) {
            // Each call builds and probes a new client; nothing is kept between calls.
            CrmService service = new CrmService();
            Prepare(service, settings.Url, settings);
            try {
                // The probe's response is discarded; only whether it throws matters.
                service.Execute(new WhoAmIRequest());
                return service;
            }
            catch (Exception e) {
                // Any exception becomes a null return, whether it comes from the network, the
                // login or the server. ConditionalLog.Error writes it even when logging is
                // disabled.
                ConditionalLog.Error("The CRM web service isn't available.", e, typeof(CrmService));
                return null;
            }
        }
        
        /// <summary>
        /// Returns a metadata service at the settings' metadata URL.
        /// </summary>
        public static metadataservice.IMetadataService GetActiveMetadata(ConfigurationSettings settings) {
            // There is no probe here, so a wrong metadata URL or login surfaces only on the first
            // metadata call.
            metadataservice.MetadataService service = new metadataservice.MetadataService();
            Prepare(service, settings.MetadataUrl, settings);
            return service;
        }
        
        private static void Prepare(SoapHttpClientProtocol service, string url, ConfigurationSettings settings) {
            // Both clients get their credential from the same User and Password, and the
            // connection group name is derived from that credential.
            System.Net.NetworkCredential credential = SecurityUtil.CreateNetworkCredential(settings.User, settings.Password);
            service.Url = url;
            service.Credentials = credential;
            // With authenticated connection sharing turned on, the platform reuses connections
            // only within the same group name. A group per credential keeps connections opened
            // under different logins in separate pools.
            service.ConnectionGroupName = SecurityUtil.GetConnectionGroupName(credential);
            // After the first authenticated request succeeds, the Authorization header is sent
            // with later requests up front, which saves a challenge round trip.
            service.PreAuthenticate = true;
            // Lets an authenticated connection be reused for later requests in its group without
            // authenticating again.
            service.UnsafeAuthenticatedConnectionSharing = true;
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://schemas.microsoft.com/crm/2006/WebServices/Execute", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Bare)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("CallerIdValue")]
        [return: System.Xml.Serialization.XmlElementAttribute("Response", Namespace="http://schemas.microsoft.com/crm/2006/WebServices")]
        public Response Execute([System.Xml.Serialization.XmlElementAttribute(Namespace="http://schemas.microsoft.com/crm/2006/WebServices")] Request Request) {
            // Bare style makes the Request object itself the body element, and the serializer
            // writes it as its concrete request type. The concrete Response subtype comes back at
            // index 0.
            object[] results = this.Invoke("Execute", new object[] {
                        Request});
            return ((Response)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapHeaderAttribute("CallerIdValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://schemas.microsoft.com/crm/2006/WebServices/Fetch", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Bare)]
        [return: System.Xml.Serialization.XmlElementAttribute(Namespace="http://schemas.microsoft.com/crm/2006/WebServices")]
        public string Fetch([System.Xml.Serialization.XmlElementAttribute(Namespace="http://schemas.microsoft.com/crm/2006/WebServices")] string fetchXml) {
            // The query and its result are both FetchXML strings; parsing the result is left to
            // the caller.
            object[] results = this.Invoke("Fetch", new object[] {
                        fetchXml});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://schemas.microsoft.com/crm/2006/WebServices/Create", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Bare)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("CallerIdValue")]
        [return: System.Xml.Serialization.XmlElementAttribute(Namespace="http://schemas.microsoft.com/crm/2006/WebServices")]
        public System.Guid Create([System.Xml.Serialization.XmlElementAttribute(Namespace="http://schemas.microsoft.com/crm/2006/WebServices")] BusinessEntity entity) {
            // Returns the ID the server assigned to the new entity.
            object[] results = this.Invoke("Create", new object[] {
                        entity});
            return ((System.Guid)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://schemas.microsoft.com/crm/2006/WebServices/Delete", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Bare)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("CallerIdValue")]
        public void Delete([System.Xml.Serialization.XmlElementAttribute(Namespace="http://schemas.microsoft.com/crm/2006/WebServices")] string entityName, [System.Xml.Serialization.XmlElementAttribute(Namespace="http://schemas.microsoft.com/crm/2006/WebServices")] System.Guid id) {
            // There is no return value, so success means only that Invoke did not throw.
            this.Invoke("Delete", new object[] {
                        entityName,
                        id});
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://schemas.microsoft.com/crm/2006/WebServices/Retrieve", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Bare)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("CallerIdValue")]
        [return: System.Xml.Serialization.XmlElementAttribute(Namespace="http://schemas.microsoft.com/crm/2006/WebServices")]
        public BusinessEntity Retrieve([System.Xml.Serialization.XmlElementAttribute(Namespace="http://schemas.microsoft.com/crm/2006/WebServices")] string entityName, [System.Xml.Serialization.XmlElementAttribute(Namespace="http://schemas.microsoft.com/crm/2006/WebServices")] System.Guid id, [System.Xml.Serialization.XmlElementAttribute(Namespace="http://schemas.microsoft.com/crm/2006/WebServices")] ColumnSetBase columnSet) {
            // columnSet limits which attributes come back; the entity is identified by its schema
            // name and ID.
            object[] results = this.Invoke("Retrieve", new object[] {
                        entityName,
                        id,
                        columnSet});
            return ((BusinessEntity)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapHeaderAttribute("CallerIdValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://schemas.microsoft.com/crm/2006/WebServices/RetrieveMultiple", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Bare)]
        [return: System.Xml.Serialization.XmlElementAttribute(Namespace="http://schemas.microsoft.com/crm/2006/WebServices")]
        public BusinessEntityCollection RetrieveMultiple([System.Xml.Serialization.XmlElementAttribute(Namespace="http://schemas.microsoft.com/crm/2006/WebServices")] QueryBase query) {
            // The query object decides the entity, filter and paging, and the matches arrive as
            // one BusinessEntityCollection.
            object[] results = this.Invoke("RetrieveMultiple", new object[] {
                        query});
            return ((BusinessEntityCollection)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://schemas.microsoft.com/crm/2006/WebServices/Update", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Bare)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("CallerIdValue")]
        public void Update([System.Xml.Serialization.XmlElementAttribute(Namespace="http://schemas.microsoft.com/crm/2006/WebServices")] BusinessEntity entity) {
            // The entity must carry its own ID. As with Delete, a server error reaches the caller
            // as an exception.
            this.Invoke("Update", new object[] {
                        entity});
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.microsoft.com/crm/2006/WebServices")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://schemas.microsoft.com/crm/2006/WebServices", IsNullable=false)]
    public class CallerId : System.Web.Services.Protocols.SoapHeader {
        
        /// <remarks/>
        public System.Guid CallerGuid;
    }
}

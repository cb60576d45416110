/*
 * Declares the operations of a SOAP metadata endpoint together with the client connection
 * settings, so code written against it can use any class that supplies both. The three operations
 * return metadata at narrowing scope: the whole set filtered by MetadataFlags, one entity by name
 * filtered by EntityFlags, or one attribute of a named entity. Each is bound as document/literal
 * with Wrapped parameters, so the arguments travel inside an element named for the operation in
 * the request namespace, and the reply is read from the matching response namespace. The settings
 * properties use the names of the standard web client protocol members.
 */
namespace CRMSecurityProvider.crm.metadataservice {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    public interface IMetadataService {
        
        /// <remarks/>
        string Url {
            // Address all three metadata operations are sent to; their SOAPAction values are fixed
            // strings, so this is what changes between servers.
            get;
            set;
        }
        
        /// <remarks/>
        int Timeout {
            get;
            set;
        }
        
        /// <remarks/>
        System.Net.ICredentials Credentials {
            get;
            set;
        }
        
        /// <remarks/>
        bool UnsafeAuthenticatedConnectionSharing {
            get;
            set;
        }
        
        /// <remarks/>
        bool PreAuthenticate {
            // When set, credentials go out with the first request instead of waiting for an
            // authentication challenge.
            get;
            set;
        }
        
        /// <remarks/>
        string ConnectionGroupName {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://schemas.microsoft.com/crm/2006/WebServices/RetrieveMetadata", RequestNamespace="http://schemas.microsoft.com/crm/2006/WebServices", ResponseNamespace="http://schemas.microsoft.com/crm/2006/WebServices", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        Metadata RetrieveMetadata(MetadataFlags flags);
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://schemas.microsoft.com/crm/2006/WebServices/RetrieveEntityMetadata", RequestNamespace="http://schemas.microsoft.com/crm/2006/WebServices", ResponseNamespace="http://schemas.microsoft.com/crm/2006/WebServices", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        EntityMetadata RetrieveEntityMetadata(string entityName, EntityFlags flags);
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://schemas.microsoft.com/crm/2006/WebServices/RetrieveAttributeMetadata", RequestNamespace="http://schemas.microsoft.com/crm/2006/WebServices", ResponseNamespace="http://schemas.microsoft.com/crm/2006/WebServices", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        AttributeMetadata RetrieveAttributeMetadata(string entityName, string attributeName);
    }
}

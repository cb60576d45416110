/*
 * Declares the record operations of a SOAP endpoint with the same connection settings as the
 * metadata contract. Execute sends a generic Request and returns a Response. Fetch takes a query
 * as an XML string and returns its result as a string. Create returns the new record's Guid,
 * Retrieve reads one record by entity name and id limited to a ColumnSetBase, RetrieveMultiple
 * runs a QueryBase, and Update and Delete change or remove records. Every operation uses Bare
 * parameters, so each argument is its own body element in the namespace its XmlElementAttribute
 * gives, and every operation names CallerIdValue as the member holding a SOAP header.
 */
namespace CRMSecurityProvider.crm.webservice {
    using System;
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    public interface ICrmService {
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://schemas.microsoft.com/crm/2006/WebServices/Execute", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Bare)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("CallerIdValue")]
        [return: System.Xml.Serialization.XmlElementAttribute("Response", Namespace="http://schemas.microsoft.com/crm/2006/WebServices")]
        Response Execute([System.Xml.Serialization.XmlElementAttribute(Namespace="http://schemas.microsoft.com/crm/2006/WebServices")] Request Request);
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapHeaderAttribute("CallerIdValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://schemas.microsoft.com/crm/2006/WebServices/Fetch", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Bare)]
        [return: System.Xml.Serialization.XmlElementAttribute(Namespace="http://schemas.microsoft.com/crm/2006/WebServices")]
        string Fetch([System.Xml.Serialization.XmlElementAttribute(Namespace="http://schemas.microsoft.com/crm/2006/WebServices")] string fetchXml);
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://schemas.microsoft.com/crm/2006/WebServices/Create", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Bare)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("CallerIdValue")]
        [return: System.Xml.Serialization.XmlElementAttribute(Namespace="http://schemas.microsoft.com/crm/2006/WebServices")]
        System.Guid Create([System.Xml.Serialization.XmlElementAttribute(Namespace="http://schemas.microsoft.com/crm/2006/WebServices")] BusinessEntity entity);
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://schemas.microsoft.com/crm/2006/WebServices/Delete", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Bare)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("CallerIdValue")]
        void Delete([System.Xml.Serialization.XmlElementAttribute(Namespace="http://schemas.microsoft.com/crm/2006/WebServices")] string entityName, [System.Xml.Serialization.XmlElementAttribute(Namespace="http://schemas.microsoft.com/crm/2006/WebServices")] System.Guid id);
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://schemas.microsoft.com/crm/2006/WebServices/Retrieve", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Bare)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("CallerIdValue")]
        [return: System.Xml.Serialization.XmlElementAttribute(Namespace="http://schemas.microsoft.com/crm/2006/WebServices")]
        BusinessEntity Retrieve([System.Xml.Serialization.XmlElementAttribute(Namespace="http://schemas.microsoft.com/crm/2006/WebServices")] string entityName, [System.Xml.Serialization.XmlElementAttribute(Namespace="http://schemas.microsoft.com/crm/2006/WebServices")] System.Guid id, [System.Xml.Serialization.XmlElementAttribute(Namespace="http://schemas.microsoft.com/crm/2006/WebServices")] ColumnSetBase columnSet);
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapHeaderAttribute("CallerIdValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://schemas.microsoft.com/crm/2006/WebServices/RetrieveMultiple", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Bare)]
        [return: System.Xml.Serialization.XmlElementAttribute(Namespace="http://schemas.microsoft.com/crm/2006/WebServices")]
        BusinessEntityCollection RetrieveMultiple([System.Xml.Serialization.XmlElementAttribute(Namespace="http://schemas.microsoft.com/crm/2006/WebServices")] QueryBase query);
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://schemas.microsoft.com/crm/2006/WebServices/Update", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Bare)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("CallerIdValue")]
        void Update([System.Xml.Serialization.XmlElementAttribute(Namespace="http://schemas.microsoft.com/crm/2006/WebServices")] BusinessEntity entity);
        
        /// <remarks/>
        string Url {
            // Endpoint for all seven operations; their SOAPAction values are fixed, so only this
            // address changes when pointing the client at another server.
            get;
            set;
        }
        
        /// <remarks/>
        int Timeout {
            // Time limit applied to each call made through this contract, Fetch and
            // RetrieveMultiple included.
            get;
            set;
        }
        
        /// <remarks/>
        System.Net.ICredentials Credentials {
            // Credentials authenticate each request at the transport level; the CallerIdValue
            // header is separate from them and travels inside the SOAP envelope.
            get;
            set;
        }
        
        /// <remarks/>
        bool UnsafeAuthenticatedConnectionSharing {
            // When set, authenticated connections may be reused across requests; pair it with
            // ConnectionGroupName so that callers with different Credentials do not end up on a
            // shared connection.
            get;
            set;
        }
        
        /// <remarks/>
        bool PreAuthenticate {
            // When set, authentication data is sent with the first request instead of after the
            // server's challenge.
            get;
            set;
        }
        
        /// <remarks/>
        string ConnectionGroupName {
            // Connections with different group names are kept apart, which keeps requests made for
            // different identities on separate connections.
            get;
            set;
        }
    }
}

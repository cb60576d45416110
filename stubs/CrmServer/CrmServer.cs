// A stand-in for the CRM 3.0 web services: SOAP 1.1 over HTTP on loopback, with Basic
// authentication, reading and writing bodies with the project's own proxy types.
namespace CrmStandIn
{
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Net;
  using System.Text;
  using System.Threading;
  using System.Xml;
  using System.Xml.Serialization;

  using CRMSecurityProvider.crm.webservice;

  public class CrmServer : IDisposable
  {
    public const string Ns = "http://schemas.microsoft.com/crm/2006/WebServices";

    private const string SoapNs = "http://schemas.xmlsoap.org/soap/envelope/";

    private readonly HttpListener listener = new HttpListener();

    private readonly string authorization;

    private readonly Dictionary<string, XmlSerializer> serializers = new Dictionary<string, XmlSerializer>();

    private readonly CrmStore store = new CrmStore();

    public CrmServer(string prefix, string login, string password)
    {
      // Only loopback prefixes are accepted here, while a real CRM server takes requests from the
      // network.
      if (!new Uri(prefix).IsLoopback)
      {
        throw new ArgumentException("The stand-in listens on loopback only.", "prefix");
      }

      this.listener.Prefixes.Add(prefix);
      this.listener.AuthenticationSchemes = AuthenticationSchemes.Basic;
      this.authorization = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(login + ":" + password));
    }

    public void Start()
    {
      this.listener.Start();
      new Thread(this.Listen) { IsBackground = true }.Start();
    }

    public void Dispose()
    {
      this.listener.Close();
    }

    private void Listen()
    {
      while (true)
      {
        HttpListenerContext context;
        try
        {
          context = this.listener.GetContext();
        }
        catch (Exception)
        {
          return;
        }

        ThreadPool.QueueUserWorkItem(state => this.Handle(context));
      }
    }

    private void Handle(HttpListenerContext context)
    {
      // HttpListener's identity drops the domain of DOMAIN\user under Mono, so the header is read.
      if (context.Request.Headers["Authorization"] != this.authorization)
      {
        context.Response.StatusCode = 401;
        context.Response.Close();
        return;
      }

      string body;
      try
      {
        string request = new StreamReader(context.Request.InputStream).ReadToEnd();
        string action = (context.Request.Headers["SOAPAction"] ?? string.Empty).Trim('"');
        action = action.Substring(action.LastIndexOf('/') + 1);
        string path = context.Request.Url.AbsolutePath.ToLowerInvariant();
        lock (this.store)
        {
          body = path.EndsWith("/mscrmservices/2006/metadataservice.asmx") ? this.Metadata(action, request)
            : path.EndsWith("/mscrmservices/2006/crmservice.asmx") ? this.Crm(action, request)
            : throw new ArgumentException("The stand-in serves no " + path + ".");
        }

        context.Response.StatusCode = 200;
      }
      catch (Exception e)
      {
        body = string.Format("<soap:Fault><faultcode>soap:Server</faultcode><faultstring>{0}</faultstring></soap:Fault>", System.Security.SecurityElement.Escape(e.Message));
        context.Response.StatusCode = 500;
      }

      byte[] bytes = Encoding.UTF8.GetBytes(string.Format("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"{0}\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><soap:Body>{1}</soap:Body></soap:Envelope>", SoapNs, body));
      context.Response.ContentType = "text/xml; charset=utf-8";
      context.Response.ContentLength64 = bytes.Length;
      context.Response.OutputStream.Write(bytes, 0, bytes.Length);
      context.Response.Close();
    }

    private string Crm(string action, string request)
    {
      // Of the CrmService methods, only Execute, Create, RetrieveMultiple and Fetch are answered
      // here. The real service also offers Retrieve, Update and Delete as methods of their own,
      // and here any other action comes back as a SOAP fault.
      switch (action)
      {
        case "Execute":
          return this.Write("Response", this.store.Execute(this.Read<Request>(request, "Request")));
        case "Create":
          return this.Write("CreateResult", this.store.Create(this.Read<BusinessEntity>(request, "entity")));
        case "RetrieveMultiple":
          return this.Write("RetrieveMultipleResult", this.store.RetrieveMultiple((QueryExpression)this.Read<QueryBase>(request, "query"), false));
        case "Fetch":
          return this.Write("FetchResult", this.store.Fetch(this.Read<string>(request, "fetchXml")));
        default:
          throw new NotSupportedException("The stand-in doesn't serve " + action + ".");
      }
    }

    private string Metadata(string action, string request)
    {
      // Only RetrieveAttributeMetadata is answered here, while the real MetadataService also
      // retrieves whole entities and the full metadata.
      if (action != "RetrieveAttributeMetadata")
      {
        throw new NotSupportedException("The stand-in doesn't serve " + action + ".");
      }

      var metadata = CrmStore.AttributeMetadata(this.Read<string>(request, "entityName"), this.Read<string>(request, "attributeName"));
      return string.Format("<{0}Response xmlns=\"{1}\">{2}</{0}Response>", action, Ns, this.Write("RetrieveAttributeMetadataResult", metadata));
    }

    /// <summary>
    /// Reads the first element of that name in the request, from the text, so that xsi:type
    /// prefixes declared on the envelope resolve.
    /// </summary>
    private T Read<T>(string request, string name)
    {
      var reader = XmlReader.Create(new StringReader(request));
      if (!reader.ReadToFollowing(name, Ns))
      {
        throw new ArgumentException("The request has no " + name + " element.");
      }

      return (T)this.Serializer(typeof(T), name).Deserialize(reader);
    }

    private string Write<T>(string name, T value)
    {
      var text = new StringWriter();
      using (var writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
      {
        this.Serializer(typeof(T), name).Serialize(writer, value);
      }

      return text.ToString();
    }

    private XmlSerializer Serializer(Type type, string name)
    {
      XmlSerializer serializer;
      if (!this.serializers.TryGetValue(type + name, out serializer))
      {
        serializer = new XmlSerializer(type, new XmlRootAttribute(name) { Namespace = Ns });
        this.serializers[type + name] = serializer;
      }

      return serializer;
    }
  }
}

// Client of the city's ABRASF 2.04 NFS-e web service (document/literal, bare), in the form a web
// reference generates.
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace proxy_ourinhos_prod
{
    /// <summary>
    /// No constructor sets Url, so the caller must assign the endpoint before either call; both
    /// operations share the binding namespace declared here.
    /// </summary>
    [WebServiceBinding(Name = "NfseWSServiceSoapBinding", Namespace = "http://nfse.abrasf.org.br")]
    public class NfseWSService : SoapHttpClientProtocol
    {
        /// <summary>
        /// With the bare style, the request object becomes the SOAP body element itself, named
        /// after the parameter, so renaming ConsultarLoteRpsRequest changes the element the server
        /// receives.
        /// </summary>
        [SoapDocumentMethod("http://nfse.abrasf.org.br/ConsultarLoteRps", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("ConsultarLoteRpsResponse", Namespace = "http://nfse.abrasf.org.br")]
        public output ConsultarLoteRps([XmlElement(Namespace = "http://nfse.abrasf.org.br")] input ConsultarLoteRpsRequest)
        {
            // Invoke returns the deserialized results as an array, and element 0 holds the
            // ConsultarLoteRpsResponse body mapped to output.
            return (output)Invoke("ConsultarLoteRps", new object[] { ConsultarLoteRpsRequest })[0];
        }

        [SoapDocumentMethod("http://nfse.abrasf.org.br/ConsultarNfsePorRps", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("ConsultarNfsePorRpsResponse", Namespace = "http://nfse.abrasf.org.br")]
        public output ConsultarNfsePorRps([XmlElement(Namespace = "http://nfse.abrasf.org.br")] input ConsultarNfsePorRpsRequest)
        {
            return (output)Invoke("ConsultarNfsePorRps", new object[] { ConsultarNfsePorRpsRequest })[0];
        }
    }

    /// <summary>
    /// Both members carry whole XML documents as plain strings, so the serializer escapes their
    /// markup as text rather than nesting it as elements.
    /// </summary>
    [XmlType(Namespace = "http://nfse.abrasf.org.br")]
    public class input
    {
        public string nfseCabecMsg { get; set; }
        public string nfseDadosMsg { get; set; }
    }

    [XmlType(Namespace = "http://nfse.abrasf.org.br")]
    public class output
    {
        /// <summary>
        /// Holds the service's answer document as escaped text; callers must parse it themselves.
        /// </summary>
        public string outputXML { get; set; }
    }
}

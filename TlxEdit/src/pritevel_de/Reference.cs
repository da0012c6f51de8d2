namespace TlxEdit.pritevel_de
{
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;

    /// <summary>
    /// SOAP client of the TlxService web service (web reference proxy). LocalServices sets Url
    /// from the registry value TlxServiceUrl before every call and probes the service with
    /// GetVersion.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name = "TlxServiceSoap", Namespace = "http://tempuri.org/")]
    public class TlxService : System.Web.Services.Protocols.SoapHttpClientProtocol
    {
        /// <remarks/>
        public TlxService()
        {
            // No address of its own: the caller sets Url (FormOptions' setting TlxServiceUrl).
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetVersion", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetVersion()
        {
            object[] results = this.Invoke("GetVersion", new object[0]);
            return ((string)(results[0]));
        }
    }
}

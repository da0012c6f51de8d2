// Stand-in for the maker's TlxService, the SOAP web service (TlxService.asmx) that TlxEdit's
// LocalServices probes through its client proxy TlxEdit.pritevel_de.TlxService; the real server
// can't be had here. It answers the one operation the tree calls, GetVersion (SOAP 1.1,
// document/literal, namespace http://tempuri.org/), on 127.0.0.1 only, with this program's own
// assembly version. Any other operation gets a SOAP fault.
//   mono TlxService.exe [port]        (default port 8732)
// The service URL is then http://127.0.0.1:<port>/TlxService.asmx (any path is served); TlxEdit
// reads it from the registry value HKCU\Software\Pritevel\TlxEdit\TlxServiceUrl (FormOptions).
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Xml;

[assembly: AssemblyVersion("1.0.0.0")]

namespace TlxService
{
    internal static class Program
    {
        private const string SoapNamespace = "http://schemas.xmlsoap.org/soap/envelope/";
        private const string ServiceNamespace = "http://tempuri.org/";

        private static int Main(string[] args)
        {
            int nPort = 8732;
            if (args.Length > 0 && !int.TryParse(args[0], out nPort))
            {
                Console.Error.WriteLine("usage: TlxService.exe [port]");
                return 2;
            }
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + nPort + "/");
            listener.Start();
            Console.WriteLine("TlxService (stand-in) listening on http://127.0.0.1:" + nPort + "/TlxService.asmx");
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    Answer(context);
                }
                catch (Exception exc)
                {
                    Console.Error.WriteLine("TlxService: " + exc.Message);
                }
                finally
                {
                    context.Response.Close();
                }
            }
        }

        /// <summary>
        /// Reads the SOAP request and writes the answer (or a fault).
        /// </summary>
        private static void Answer(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            // Only POST is answered; a GET gets a bare 405 rather than the help page or WSDL an
            // .asmx service serves.
            if (request.HttpMethod != "POST")
            {
                context.Response.StatusCode = 405;
                return;
            }
            string sOperation = null;
            string sOperationNamespace = null;
            try
            {
                XmlDocument xmlRequest = new XmlDocument();
                xmlRequest.Load(request.InputStream);
                XmlNamespaceManager nsm = new XmlNamespaceManager(xmlRequest.NameTable);
                nsm.AddNamespace("soap", SoapNamespace);
                XmlNode body = xmlRequest.SelectSingleNode("/soap:Envelope/soap:Body", nsm);
                if (body != null)
                {
                    foreach (XmlNode node in body.ChildNodes)
                    {
                        if (node.NodeType == XmlNodeType.Element)
                        {
                            sOperation = node.LocalName;
                            sOperationNamespace = node.NamespaceURI;
                            break;
                        }
                    }
                }
            }
            catch (XmlException exc)
            {
                WriteFault(context, "soap:Client", "The request is not a SOAP message: " + exc.Message);
                return;
            }
            Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + request.RemoteEndPoint + " " + sOperation +
                " (SOAPAction " + request.Headers["SOAPAction"] + ")");

            // Routes by the body's first element only; the SOAPAction header is logged but never
            // checked, unlike ASP.NET web services, which route by it by default.
            if (sOperation == "GetVersion" && sOperationNamespace == ServiceNamespace)
            {
                string sVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                WriteEnvelope(context, 200,
                    "<GetVersionResponse xmlns=\"" + ServiceNamespace + "\"><GetVersionResult>" +
                    SecurityElementEscape(sVersion) + "</GetVersionResult></GetVersionResponse>");
            }
            else
            {
                WriteFault(context, "soap:Client", "Server did not recognize the operation '" + sOperation + "'.");
            }
        }

        private static void WriteFault(HttpListenerContext context, string sCode, string sMessage)
        {
            WriteEnvelope(context, 500,
                "<soap:Fault><faultcode>" + sCode + "</faultcode><faultstring>" +
                SecurityElementEscape(sMessage) + "</faultstring></soap:Fault>");
        }

        private static void WriteEnvelope(HttpListenerContext context, int nStatusCode, string sBody)
        {
            string sXml = "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                "<soap:Envelope xmlns:soap=\"" + SoapNamespace + "\" " +
                "xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
                "<soap:Body>" + sBody + "</soap:Body></soap:Envelope>";
            byte[] baXml = new UTF8Encoding(false).GetBytes(sXml);
            context.Response.StatusCode = nStatusCode;
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.ContentLength64 = baXml.Length;
            context.Response.OutputStream.Write(baXml, 0, baXml.Length);
        }

        private static string SecurityElementEscape(string s)
        {
            return System.Security.SecurityElement.Escape(s == null ? "" : s);
        }
    }
}

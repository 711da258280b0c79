// Stand-in for the BELLAREN workflow server, on loopback: it answers the library's SOAP calls,
// the Windows sign-in endpoint and file downloads from state kept in memory. It is not the real
// server, and it checks no Windows credentials.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using BELLAREN.Api;

namespace BellarenServer
{
    static class Program
    {
        const string Ns = "http://www.workflow-server.example/wsapi";
        const string SoapNs = "http://schemas.xmlsoap.org/soap/envelope/";
        // Made once: an XmlSerializer built with an XmlRootAttribute is not cached by the framework.
        static readonly XmlSerializer ArgSerializer = new XmlSerializer(typeof(object), new XmlRootAttribute("anyType") { Namespace = Ns });
        static readonly XmlSerializer ResultSerializer = new XmlSerializer(typeof(object), new XmlRootAttribute("GenericExecuteResult") { Namespace = Ns });

        static int Main(string[] args)
        {
            string url = null;
            string windowsUser = null;
            var users = new Dictionary<string, string>();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--url") { url = args[i + 1]; }
                else if (args[i] == "--windows-user") { windowsUser = args[i + 1]; }
                else if (args[i] == "--user" && args[i + 1].Contains(':'))
                {
                    string[] account = args[i + 1].Split(':', 2);
                    users[account[0]] = account[1];
                }
            }
            if (url == null)
            {
                Console.Error.WriteLine("usage: BellarenServer --url http://127.0.0.1:8090/portal/ [--user NAME:PASSWORD]... [--windows-user NAME]");
                return 2;
            }
            if (url.EndsWith("/") == false) { url += "/"; }
            var server = new Server(url, users, windowsUser, Path.Combine(AppContext.BaseDirectory, "workflows.xml"));
            var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            Console.WriteLine("BELLAREN stand-in server listening on " + url);
            string basePath = new Uri(url).AbsolutePath;
            while (true)
            {
                HttpListenerContext ctx = listener.GetContext();
                try
                {
                    string path = ctx.Request.RawUrl.Split('?')[0].Substring(basePath.Length);
                    if (ctx.Request.HttpMethod == "POST" && path.Equals("BELLAREN.Api.asmx", StringComparison.OrdinalIgnoreCase))
                    {
                        Soap(server, ctx);
                    }
                    else if (path.Equals("BELLAREN.Api.Ntlm.asmx/GetSessionForNTMLUser", StringComparison.OrdinalIgnoreCase))
                    {
                        Guid? id = server.WindowsLogin(ctx.Request.QueryString["ssessionid"]);
                        if (id == null) { ctx.Response.StatusCode = 401; }
                        else { Write(ctx, "text/xml; charset=utf-8", Encoding.UTF8.GetBytes(new XElement(XName.Get("string", Ns), id.ToString()).ToString())); }
                    }
                    else if (path.StartsWith("files/") && path.Split('/').Length == 3)
                    {
                        string[] parts = path.Split('/');
                        Guid pi;
                        byte[] content = Guid.TryParse(parts[1], out pi) ? server.FileContent(pi, Uri.UnescapeDataString(parts[2])) : null;
                        if (content == null) { ctx.Response.StatusCode = 404; }
                        else { Write(ctx, "application/octet-stream", content); }
                    }
                    else
                    {
                        ctx.Response.StatusCode = 404;
                    }
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e);
                    ctx.Response.StatusCode = 500;
                }
                ctx.Response.Close();
            }
        }

        /// <summary>
        /// Reads a GenericExecute call and answers it with the result wrapped by ServiceResult,
        /// both in the XmlSerializer format that the generated client uses.
        /// </summary>
        static void Soap(Server server, HttpListenerContext ctx)
        {
            XElement call = XDocument.Load(ctx.Request.InputStream).Descendants(XName.Get("GenericExecute", Ns)).First();
            XElement args = call.Element(XName.Get("args", Ns));
            object[] fnargs = args == null ? new object[0] : args.Elements().Select(a => ArgSerializer.Deserialize(a.CreateReader())).ToArray();
            object result = server.Call(Guid.Parse(call.Element(XName.Get("sessionid", Ns)).Value), call.Element(XName.Get("fn", Ns)).Value, fnargs);
            using (var body = new MemoryStream())
            {
                using (XmlWriter w = XmlWriter.Create(body, new XmlWriterSettings() { Encoding = new UTF8Encoding(false) }))
                {
                    w.WriteStartElement("s", "Envelope", SoapNs);
                    w.WriteStartElement("s", "Body", SoapNs);
                    w.WriteStartElement("GenericExecuteResponse", Ns);
                    ResultSerializer.Serialize(w, new ServiceResult(result).ToTransport());
                    w.WriteEndElement();
                    w.WriteEndElement();
                    w.WriteEndElement();
                }
                Write(ctx, "text/xml; charset=utf-8", body.ToArray());
            }
        }

        static void Write(HttpListenerContext ctx, string contentType, byte[] content)
        {
            ctx.Response.ContentType = contentType;
            ctx.Response.ContentLength64 = content.Length;
            ctx.Response.OutputStream.Write(content, 0, content.Length);
        }
    }
}

// Stand-in for the vendor's update server, which UpdateHelper posts to. It listens on
// http://127.0.0.1:PORT/ (PORT is the first argument) and answers:
//   POST /?productid=stu&action=Update    (form field "version": base64 of the client data JSON)
//       {"version": "A.B.C.D", "versioninfo": "http://127.0.0.1:PORT/versiondata.xml"}, the newest
//       active version in versiondata.xml beside this exe.
//   POST /?productid=stu&action=Feedback  (the same form field) appends the decoded client data,
//       which carries the feedback as its Payload, to feedback.txt beside this exe; answers 200.
//   GET /versiondata.xml                  the file itself, as XmlHelper.ReadXML reads it.
// Anything else: 404.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace UpdateServer
{
    static class Program
    {
        private const string VersionDataFile = "versiondata.xml";
        private const string FeedbackFile = "feedback.txt";

        private static string folder;
        private static string baseAddress;

        static int Main(string[] args)
        {
            int port;
            if (args.Length < 1 || !int.TryParse(args[0], out port) || port < 1 || port > 65535)
            {
                Console.Error.WriteLine("Usage: mono UpdateServer.exe PORT");
                return 1;
            }

            folder = Path.GetDirectoryName(typeof(Program).Assembly.Location);
            baseAddress = string.Format("http://127.0.0.1:{0}/", port);

            var listener = new HttpListener();
            listener.Prefixes.Add(baseAddress);
            listener.Start();
            Console.WriteLine("UpdateServer listening on {0} (files in {1})", baseAddress, folder);

            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    Handle(context.Request, context.Response);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("UpdateServer: {0}", ex);
                    context.Response.StatusCode = 500;
                }
                Console.WriteLine("{0} {1} -> {2}", context.Request.HttpMethod, context.Request.Url.PathAndQuery, context.Response.StatusCode);
                context.Response.Close();
            }
        }

        private static void Handle(HttpListenerRequest request, HttpListenerResponse response)
        {
            string path = request.Url.AbsolutePath;

            if (request.HttpMethod == "GET" && path == "/" + VersionDataFile)
            {
                Write(response, 200, "application/xml", File.ReadAllBytes(Path.Combine(folder, VersionDataFile)));
                return;
            }

            if (request.HttpMethod != "POST" || path != "/" || request.QueryString["productid"] != "stu")
            {
                response.StatusCode = 404;
                return;
            }

            string action = request.QueryString["action"];
            if (action != "Update" && action != "Feedback")
            {
                response.StatusCode = 404;
                return;
            }

            string clientData;
            try
            {
                string encoded = ReadForm(request)["version"];
                clientData = Encoding.UTF8.GetString(Convert.FromBase64String(encoded));
            }
            catch (Exception)
            {
                // No "version" field, or one that is not base64.
                response.StatusCode = 400;
                return;
            }

            if (action == "Update")
            {
                string newest = NewestActiveVersion();
                string json = newest == null
                    ? "{}"
                    : string.Format("{{\"version\": \"{0}\", \"versioninfo\": \"{1}{2}\"}}", newest, baseAddress, VersionDataFile);
                Write(response, 200, "application/json", Encoding.UTF8.GetBytes(json));
            }
            else
            {
                // The program serialises the client data on one line, so each feedback is one line.
                string line = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss") + "Z " + clientData + Environment.NewLine;
                File.AppendAllText(Path.Combine(folder, FeedbackFile), line, new UTF8Encoding(false));
                Console.WriteLine("Feedback: {0}", clientData);
                response.StatusCode = 200;
            }
        }

        /// <summary>
        /// The fields of an application/x-www-form-urlencoded body.
        /// </summary>
        private static Dictionary<string, string> ReadForm(HttpListenerRequest request)
        {
            string body;
            using (var reader = new StreamReader(request.InputStream, request.ContentEncoding ?? Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }

            var fields = new Dictionary<string, string>();
            foreach (string pair in body.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int equals = pair.IndexOf('=');
                string name = WebUtility.UrlDecode(equals < 0 ? pair : pair.Substring(0, equals));
                string value = equals < 0 ? "" : WebUtility.UrlDecode(pair.Substring(equals + 1));
                fields[name] = value;
            }
            return fields;
        }

        /// <summary>
        /// The newest version marked IsActive in versiondata.xml as "Major.Minor.RevisionMajor.RevisionMinor",
        /// or null when none is active. The file is read on every call, so edits apply at once.
        /// </summary>
        private static string NewestActiveVersion()
        {
            XDocument document = XDocument.Load(Path.Combine(folder, VersionDataFile));

            var active = document.Root.Elements("VersionHistory")
                .Where(v => XmlConvert.ToBoolean(v.Element("IsActive").Value.Trim()))
                .Select(v => new[]
                {
                    Number(v, "Version", "Major"), Number(v, "Version", "Minor"),
                    Number(v, "Revision", "Major"), Number(v, "Revision", "Minor")
                })
                .OrderByDescending(n => n[0]).ThenByDescending(n => n[1]).ThenByDescending(n => n[2]).ThenByDescending(n => n[3])
                .FirstOrDefault();

            return active == null ? null : string.Join(".", active);
        }

        private static int Number(XElement versionHistory, string part, string field)
        {
            return int.Parse(versionHistory.Element(part).Element(field).Value.Trim());
        }

        private static void Write(HttpListenerResponse response, int statusCode, string contentType, byte[] content)
        {
            response.StatusCode = statusCode;
            response.ContentType = contentType;
            response.ContentLength64 = content.Length;
            response.OutputStream.Write(content, 0, content.Length);
        }
    }
}

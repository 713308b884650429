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
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using System.Xml.Linq;

namespace UpdateServer
{
    static class Program
    {
        private static readonly string folder = Path.GetDirectoryName(typeof(Program).Assembly.Location);
        private static string baseAddress;

        static void Main(string[] args)
        {
            baseAddress = "http://127.0.0.1:" + int.Parse(args[0]) + "/";
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(baseAddress);
            listener.Start();
            Console.WriteLine("UpdateServer listening on {0}", baseAddress);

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
                context.Response.Close();
            }
        }

        private static void Handle(HttpListenerRequest request, HttpListenerResponse response)
        {
            string path = request.Url.AbsolutePath;
            string action = request.QueryString["action"];

            if (request.HttpMethod == "GET" && path == "/versiondata.xml")
            {
                Write(response, File.ReadAllText(Path.Combine(folder, "versiondata.xml")));
            }
            else if (request.HttpMethod != "POST" || path != "/" || request.QueryString["productid"] != "stu"
                || (action != "Update" && action != "Feedback"))
            {
                response.StatusCode = 404;
            }
            else if (action == "Update")
            {
                Write(response, "{\"version\": \"" + NewestActiveVersion() + "\", \"versioninfo\": \"" + baseAddress + "versiondata.xml\"}");
            }
            else
            {
                string body = new StreamReader(request.InputStream).ReadToEnd();
                string clientData = Encoding.UTF8.GetString(Convert.FromBase64String(HttpUtility.ParseQueryString(body)["version"]));
                // The program serialises the client data on one line, so each feedback is one line.
                File.AppendAllText(Path.Combine(folder, "feedback.txt"), clientData + Environment.NewLine);
                Console.WriteLine("Feedback: {0}", clientData);
            }
        }

        /// <summary>
        /// The newest version marked IsActive in versiondata.xml, as "Major.Minor.RevisionMajor.RevisionMinor".
        /// The file is read on every call, so edits apply at once.
        /// </summary>
        private static string NewestActiveVersion()
        {
            return XDocument.Load(Path.Combine(folder, "versiondata.xml")).Root.Elements("VersionHistory")
                .Where(v => (bool)v.Element("IsActive"))
                .Select(v => new Version((int)v.Element("Version").Element("Major"), (int)v.Element("Version").Element("Minor"),
                    (int)v.Element("Revision").Element("Major"), (int)v.Element("Revision").Element("Minor")))
                .Max()
                .ToString();
        }

        private static void Write(HttpListenerResponse response, string content)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(content);
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }
    }
}

/*
 * Talks to the update server and builds the client report it sends. PostUserData turns a
 * dictionary of installation, version and machine values into JSON, Base64-encodes it, and posts
 * it with the action in the query string. GetUpdateCheckData reads the "version" and "versioninfo"
 * keys from the JSON reply. GetProgramVersions compares that version with the running assembly,
 * and only when the server's is newer does it download the version-info XML and read it into
 * VersionHistory entries, which GetVersionHistory searches for an exact match. PostClientData
 * separately writes settings values to an XML file and uploads it over FTP; most failures become
 * message boxes and empty results.
 */
using AlroVo.Models;
using AlroVo.Properties;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;

namespace AlroVo.Helpers
{
    class UpdateHelper
    {
        /// <summary>
        /// Holds the two values taken from the server's update reply; a null or empty value in
        /// either makes GetProgramVersions return an empty list.
        /// </summary>
        internal sealed class UpdateCheckData
        {
            public string LatestVersion { get; set; }
            public string VersionInfoUrl { get; set; }
        }

        /// <summary>
        /// Both are replaced on every GetUserData call and only read there, so they keep the last
        /// call's values until the next one.
        /// </summary>
        private static Dictionary<string, string> ClientData { get; set; }
        private static Dictionary<string, string> Feedback { get; set; }

        /// <summary>
        /// medtager det seneste versionsresumé fra update serveren
        /// </summary>
        internal static List<VersionHistory> GetProgramVersions()
        {
            // Passes silent as false, so a failed request shows a message box and the empty reply
            // ends as an empty list.
            return GetProgramVersions(GetUpdateCheckData());
        }

        internal static List<VersionHistory> GetProgramVersions(UpdateCheckData updateCheckData)
        {
            string tempFile = null;
            try
            {
                // Missing reply data gives an empty list instead of an exception, so "no data" and
                // "no newer version" look the same to callers.
                if (updateCheckData == null || string.IsNullOrEmpty(updateCheckData.LatestVersion) || string.IsNullOrEmpty(updateCheckData.VersionInfoUrl))
                    return new List<VersionHistory>();

                if (!IsNewerVersion(updateCheckData.LatestVersion))
                    return new List<VersionHistory>();

                byte[] data;
                using (var wc = new WebClient())
                    data = wc.DownloadData(updateCheckData.VersionInfoUrl);
                // XmlHelper.ReadXML reads from a path, so the downloaded bytes go to a temp file
                // first, which GetTempFileName has already created.
                tempFile = Path.GetTempFileName();
                File.WriteAllBytes(tempFile, data);
                return XmlHelper.ReadXML(tempFile);
            }
            catch (Exception ex)
            {
                // Download, XML and version-parsing errors all leave as a plain Exception that
                // carries only the message, so the original type and stack trace are not passed
                // on.
                throw new Exception("Error reading version information: " + ex.Message);
            }
            finally
            {
                // tempFile is still null if the failure came before the temp file existed; delete
                // errors are swallowed so they cannot replace the result or the exception.
                if (tempFile != null && File.Exists(tempFile))
                {
                    try
                    {
                        File.Delete(tempFile);
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when there is no update data, whereas GetLatestVersion returns "" in the
        /// same case.
        /// </summary>
        internal static string GetLatestVersions()
        {
            var updateCheckData = GetUpdateCheckData();
            return updateCheckData == null ? null : updateCheckData.LatestVersion;
        }

        /// <summary>
        /// silent goes to PostUserData: when true, a non-OK status returns null without a message
        /// box, and a request exception reaches the caller.
        /// </summary>
        internal static UpdateCheckData GetUpdateCheckData(bool silent = false)
        {
            var result = PostUserData(Action.Update, silent);
            if (string.IsNullOrEmpty(result)) return null;

            // The reply must be a flat JSON object of strings; other text makes DeserializeObject
            // throw, uncaught here. "version" is required, and a missing "versioninfo" becomes "",
            // which GetProgramVersions treats as no data.
            var values = JsonConvert.DeserializeObject<Dictionary<string, string>>(result);
            if (values == null || !values.ContainsKey("version")) return null;

            return new UpdateCheckData
            {
                LatestVersion = values["version"],
                VersionInfoUrl = values.ContainsKey("versioninfo") ? values["versioninfo"] : ""
            };
        }

        /// <summary>
        /// Each setting becomes a data element with name and value attributes under userdata; the
        /// GUID file name makes every upload a separate remote file.
        /// </summary>
        public static void PostClientData()
        {
            try
            {
                string filename = Guid.NewGuid().ToString() + ".xml";

                XDocument xml = new XDocument(new XElement("userdata"));

                XElement xelement = xml.Root;
                // A null setting value makes the XAttribute constructor throw, which lands in the
                // message box below before anything is saved or uploaded.
                xelement.Add(new XElement("data", new XAttribute("name", "UniqueId"), new XAttribute("value", Settings.Default.UniqueId)));
                xelement.Add(new XElement("data", new XAttribute("name", "ProgramStartCount"), new XAttribute("value", Settings.Default.ProgramStartCount)));
                xelement.Add(new XElement("data", new XAttribute("name", "IsSetAsDefaultViewer"), new XAttribute("value", Settings.Default.IsSetAsDefaultViewer)));
                xelement.Add(new XElement("data", new XAttribute("name", "Timestamp"), new XAttribute("value", DateTime.Now.ToUniversalTime())));
                xelement.Add(new XElement("data", new XAttribute("name", "EmailAddress"), new XAttribute("value", Settings.Default.EmailAddress)));
                xelement.Add(new XElement("data", new XAttribute("name", "LicenseKey"), new XAttribute("value", Settings.Default.LicenseKey)));
                xelement.Add(new XElement("data", new XAttribute("name", "FeedbackRating"), new XAttribute("value", Settings.Default.FeedbackRating)));
                xelement.Add(new XElement("data", new XAttribute("name", "FeedbackComments"), new XAttribute("value", Settings.Default.FeedbackComments)));

                var path = Path.Combine(Path.GetTempPath(), filename);

                xml.Save(path);

                // The credentials come from the configuration and the upload runs over TLS; the file,
                // which holds the e-mail address and licence key, is deleted either way.
                try
                {
                    FtpsUpload("ftp://www.upload.example/public_html/userdata", Settings.Default.UploadUserName, Settings.Default.UploadPassword, path);
                }
                finally
                {
                    File.Delete(path);
                }
            }
            catch (Exception ex)
            {
                // Exceptions from building, saving, uploading or deleting are shown to the user
                // here instead of propagating.
                MessageBox.Show(string.Format("{0}{1}{1}{2}", ex.Message, Environment.NewLine, "Sorry for the inconvenience. If you would report this error at www.vendor.example, it is very appreciated."), Application.ProductName + " - An error occurred", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }

        private static string GetUserData(Action action)
        {
            List<int> versionParts = ProgramHelper.CurrentVersion().Split('.').Select(int.Parse).ToList();
            var currentVersion = new Models.Version { Major = versionParts[0], Minor = versionParts[1] };
            var currentRevision = new Revision { Major = versionParts[2], Minor = versionParts[3] };

            // Only a feedback action carries the rating and comments; for an update check Feedback
            // holds rating "0" and empty comments and is not sent, since Payload is then "".
            if (action == Action.Feedback)
            {
                Feedback = new Dictionary<string, string>
                {
                    {"Rating", Settings.Default.FeedbackRating.ToString()},
                    {"Comments", Settings.Default.FeedbackComments},
                    {"EmailAddress", Settings.Default.EmailAddress}
                };
            }
            else
            {
                Feedback = new Dictionary<string, string>
                {
                    {"Rating", 0.ToString()},
                    {"Comments", ""},
                    {"EmailAddress", Settings.Default.EmailAddress}
                };
            }

            // License is sent empty in every case, and UserCount comes from GetUserFolderCount.
            ClientData = new Dictionary<string, string>
            {
                {"InstallationId", Settings.Default.UniqueId.ToString()},
                {"StartCount", Settings.Default.ProgramStartCount.ToString()},
                {"License", ""},
                {"DefaultViewer", RegistryHelper.GetCurrentDefaultViewer()},
                {"MajorVersion", currentVersion.Major.ToString()},
                {"MinorVersion", currentVersion.Minor.ToString()},
                {"MajorRevision", currentRevision.Major.ToString()},
                {"MinorRevision", currentRevision.Minor.ToString()},
                {"OS", Environment.OSVersion.ToString()},
                {"Domain", Environment.UserDomainName},
                {"User", Environment.UserName},
                {"Machine", Environment.MachineName},
                {"Session", Environment.GetEnvironmentVariable("SESSIONNAME")},
                {"UserCount", GetUserFolderCount()},
                {"Payload", action == Action.Feedback ? JsonConvert.SerializeObject(Feedback) : ""}
            };

            // Payload is already JSON text, so it arrives as an escaped string value such as
            // "{\"Rating\":\"4\",...}" and not as a nested object.
            return JsonConvert.SerializeObject(ClientData);
        }

        private static string GetUserFolderCount()
        {
            // Gives the fixed value "0" whatever the machine.
            return "0";
        }

        /// <summary>
        /// The member name is formatted into the action query value, e.g. action=Update, so
        /// renaming a member changes what the server receives.
        /// </summary>
        public enum Action
        {
            Update,
            Feedback
        }

        /// <summary>
        /// posterar data til update server
        /// </summary>
        public static string PostUserData(Action action, bool silent = false)
        {
            try
            {
                // The JSON's UTF-8 bytes are Base64-encoded and posted as the form field
                // "version", with productid and action in the query string, e.g.
                // UpdateUrl?productid=stu&action=Feedback.
                string userData = EncodeTo64(GetUserData(action));

                var client = new RestClient(String.Format("{0}?productid=stu&action={1}", Settings.Default.UpdateUrl, action));
                var request = new RestRequest("", Method.Post);
                request.AddParameter("version", userData);
                var response = client.Execute(request);

                // Only status 200 counts as success; a feedback post returns "" even then, so only
                // update checks hand back the reply body.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    if (action == Action.Feedback)
                    {
                        MessageBox.Show("Thank you very much!", Application.ProductName + " - Message received", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        return "";
                    }
                    else
                    {
                        return response.Content;
                    }
                }
                else
                {
                    // silent suppresses the message boxes only for a non-OK status; an exception
                    // is rethrown below instead of being shown.
                    if (silent)
                        return "";
                    if (action == Action.Feedback)
                    {
                        MessageBox.Show(string.Format("{0}{1}{1}{2}", "The message could not be delivered.", Environment.NewLine, "Sorry for the inconvenience. If you would report this error at www.vendor.example, it is very appreciated."), Application.ProductName + " - An error occurred", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }
                    else
                    {
                        MessageBox.Show(string.Format("{0}{1}{2}", "A connection error occurred during update check.", Environment.NewLine, "The program will perform a check again later."), Application.ProductName + " - An error occurred", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }
                }
                return "";
            }
            catch (Exception ex)
            {
                // In silent mode the exception goes to the caller unchanged, so
                // GetUpdateCheckData(true) leaves its handling to whoever calls it.
                if (silent)
                    throw;

                MessageBox.Show(string.Format("{0}{1}{1}{2}", ex.Message, Environment.NewLine, "Sorry for the inconvenience. If you would report this error at www.vendor.example, it is very appreciated."), Application.ProductName + " - An error occurred", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
            return "";
        }

        public static string GetVersionData(string url)
        {
            try
            {
                // Returns the raw body of a GET to url, or "" after a message box for a non-200
                // status or an exception.
                var client = new RestClient(url);
                var request = new RestRequest("", Method.Get);
                request.RequestFormat = DataFormat.Xml;

                var response = client.Execute(request);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    return response.Content;
                }

                MessageBox.Show(string.Format("{0}{1}{1}{2}", "Version information could not be retrieved.", Environment.NewLine, "Sorry for the inconvenience. If you would report this error at www.vendor.example, it is very appreciated."), Application.ProductName + " - An error occurred", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return "";
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("{0}{1}{1}{2}", ex.Message, Environment.NewLine, "Sorry for the inconvenience. If you would report this error at www.vendor.example, it is very appreciated."), Application.ProductName + " - An error occurred", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
            return "";
        }

        private static string EncodeToUtf8(string jsonToSend)
        {
            // Re-decodes the UTF-8 bytes with Encoding.Default, so the text comes back unchanged
            // only when it is ASCII or the default encoding is UTF-8.
            Byte[] encodedBytes = System.Text.Encoding.UTF8.GetBytes(jsonToSend);
            jsonToSend = System.Text.Encoding.Default.GetString(encodedBytes);
            return jsonToSend;
        }

        public static string EncodeTo64(string toEncode)
        {
            // "{}" becomes the bytes 7B 7D and the Base64 text "e30=".
            byte[] toEncodeAsBytes = System.Text.Encoding.UTF8.GetBytes(toEncode);
            return Convert.ToBase64String(toEncodeAsBytes);
        }

        private static void FtpUpload(string ftpServer, string userName, string password, string filename)
        {
            using (var webClient = new WebClient())
            {
                webClient.Credentials = new NetworkCredential(userName, password);
                // The remote path is the folder URL plus the local file's name, stored with an
                // explicit STOR method.
                webClient.UploadFile(ftpServer + "/" + new FileInfo(filename).Name, "STOR", filename);
            }
        }

        private static void FtpsUpload(String ftpServer, string userName, string password, string filename)
        {
            using (var webClient = new TlsWebClient())
            {
                webClient.Credentials = new NetworkCredential(userName, password);
                // The remote name is the local GUID file name, and with a null method WebClient
                // uses STOR for an ftp URI.
                webClient.UploadFile(ftpServer + "/" + new FileInfo(filename).Name, null, filename);
            }
        }

        /// <summary>
        /// A WebClient whose FTP requests use TLS, so the credentials and the file are not sent in
        /// cleartext.
        /// </summary>
        private sealed class TlsWebClient : WebClient
        {
            protected override WebRequest GetWebRequest(Uri address)
            {
                // EnableSsl has to be set before the request is sent, so it is set here, where
                // WebClient creates each request; non-FTP requests pass through unchanged.
                WebRequest request = base.GetWebRequest(address);
                FtpWebRequest ftp = request as FtpWebRequest;
                if (ftp != null) ftp.EnableSsl = true;
                return request;
            }
        }

        internal static VersionHistory GetVersionHistory(string version)
        {
            // Passing null makes the overload fetch fresh update data itself.
            return GetVersionHistory(version, null);
        }

        internal static VersionHistory GetVersionHistory(string version, UpdateCheckData updateCheckData)
        {
            // A null or empty version returns null before any network call; otherwise it needs
            // four numeric parts, as in IsNewerVersion.
            if (string.IsNullOrEmpty(version)) return null;

            List<int> versionParts = version.Split('.').Select(int.Parse).ToList();
            var currentVersion = new Models.Version { Major = versionParts[0], Minor = versionParts[1] };
            var currentRevision = new Revision { Major = versionParts[2], Minor = versionParts[3] };

            // Reusing the caller's update data avoids a second server request. When the server has
            // nothing newer than the running assembly, the list is empty and null comes back.
            var programVersions = updateCheckData == null ? GetProgramVersions() : GetProgramVersions(updateCheckData);
            if (programVersions != null && programVersions.Count > 0)
            {
                return programVersions.OrderByDescending(o => o.Version.Major).ThenByDescending(o => o.Version.Minor).ThenByDescending(o => o.Revision.Major).ThenByDescending(o => o.Revision.Minor).FirstOrDefault(o => o.IsActive && (o.Version.Major == currentVersion.Major && o.Version.Minor == currentVersion.Minor && o.Revision.Major == currentRevision.Major && o.Revision.Minor == currentRevision.Minor));
            }

            return null;
        }

        internal static bool IsNewerVersion(string downloadVersion)
        {
            List<int> downloadParts = downloadVersion.Split('.').Select(int.Parse).ToList();
            var downVersion = new Models.Version { Major = downloadParts[0], Minor = downloadParts[1] };
            var downRevision = new Revision { Major = downloadParts[2], Minor = downloadParts[3] };

            // The reference is the version of the assembly containing this code, not
            // ProgramHelper.CurrentVersion.
            List<int> currentParts = Assembly.GetExecutingAssembly().GetName().Version.ToString().Split('.').Select(int.Parse).ToList();
            var currentVersion = new Models.Version { Major = currentParts[0], Minor = currentParts[1] };
            var currentRevision = new Revision { Major = currentParts[2], Minor = currentParts[3] };

            return (downVersion.Major > currentVersion.Major || (downVersion.Major == currentVersion.Major && (downVersion.Minor > currentVersion.Minor || (downVersion.Major == currentVersion.Major && downVersion.Minor == currentVersion.Minor && (downRevision.Major > currentRevision.Major || (downVersion.Major == currentVersion.Major && downVersion.Minor == currentVersion.Minor && downRevision.Major == currentRevision.Major && downRevision.Minor > currentRevision.Minor))))));
        }

        internal static String GetLatestVersion()
        {
            // Returns "" when there is no update data, whereas GetLatestVersions returns null.
            var updateCheckData = GetUpdateCheckData();
            return updateCheckData == null ? "" : updateCheckData.LatestVersion;
        }
    }
}

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using AlroVo.Properties;

// The tests show forms and change the program's static settings: one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace AlroVo.Tests
{
    /// <summary>
    /// An update server on 127.0.0.1 offering one version. Requests holds "POST Update", "GET
    /// versiondata.xml" or "POST Feedback", each followed by the decoded client data.
    /// </summary>
    sealed class LocalUpdateServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly string offered;
        public readonly string Url;
        public readonly ConcurrentQueue<string> Requests = new ConcurrentQueue<string>();

        public LocalUpdateServer(string offeredVersion)
        {
            offered = offeredVersion;
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(Url);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch { return; }
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                string field = body.Split('&').Select(WebUtility.UrlDecode).FirstOrDefault(f => f.StartsWith("version="));
                string data = field == null ? "" : Encoding.UTF8.GetString(Convert.FromBase64String(field.Substring(8)));
                string action = context.Request.QueryString["action"];
                string[] n = offered.Split('.');
                string answer = context.Request.HttpMethod == "GET"
                    ? "<ArrayOfVersionHistory><VersionHistory><Version><Major>" + n[0] + "</Major><Minor>" + n[1] + "</Minor></Version><Revision><Major>" + n[2]
                      + "</Major><Minor>" + n[3] + "</Minor></Revision><IsActive>true</IsActive></VersionHistory></ArrayOfVersionHistory>"
                    : action == "Update" ? "{\"version\": \"" + offered + "\", \"versioninfo\": \"" + Url + "versiondata.xml\"}" : "";
                byte[] bytes = Encoding.UTF8.GetBytes(answer);
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
                Requests.Enqueue(context.Request.HttpMethod + " " + (action ?? context.Request.Url.AbsolutePath.TrimStart('/')) + " " + data);
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }

    /// <summary>Restores the named settings when disposed.</summary>
    sealed class SettingsSnapshot : IDisposable
    {
        readonly Dictionary<string, object> saved = new Dictionary<string, object>();

        public SettingsSnapshot(params string[] names)
        {
            foreach (string name in names)
                saved[name] = Settings.Default[name];
        }

        public void Dispose()
        {
            foreach (KeyValuePair<string, object> setting in saved)
                Settings.Default[setting.Key] = setting.Value;
        }
    }

    /// <summary>
    /// Points the per-user data folder (XDG_CONFIG_HOME under Mono) at a fresh temp folder, so the
    /// signatures and the log of a test are its own.
    /// </summary>
    sealed class TempAppData : IDisposable
    {
        readonly string previous = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        readonly string root = Path.Combine(Path.GetTempPath(), "alrovo-tests", Guid.NewGuid().ToString("N"));

        public TempAppData()
        {
            Directory.CreateDirectory(root);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", root);
            if (!Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData).StartsWith(root))
                throw new InvalidOperationException("The per-user data folder cannot be redirected here.");
        }

        /// <summary>Where SignatureStore and LogHelper write.</summary>
        public string ProgramFolder
        {
            get { return Path.Combine(root, "Mellator", "PDF Studio"); }
        }

        public string Log
        {
            get { string file = Path.Combine(ProgramFolder, "log.txt"); return File.Exists(file) ? File.ReadAllText(file) : ""; }
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", previous);
            try { Directory.Delete(root, true); } catch { }
        }
    }

    /// <summary>
    /// While it lives, answers every modal dialog that opens, in order, after handing it to Seen:
    /// an answer holding a path separator is typed as the file name of a file dialog and confirmed
    /// with its Save or Open button; any other answer is the caption of the button to click ("Yes",
    /// "No", "OK"). A dialog beyond the answers is cancelled. Captions holds the dialogs seen.
    /// </summary>
    sealed class DialogAnswerer : IDisposable
    {
        readonly System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
        readonly HashSet<Form> handled = new HashSet<Form>();
        readonly string[] answers;
        public readonly List<string> Captions = new List<string>();
        public Action<Form> Seen;

        public DialogAnswerer(params string[] answers)
        {
            this.answers = answers;
            timer.Tick += delegate
            {
                foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible && handled.Add(f)).ToList())
                    Answer(dialog);
            };
            timer.Start();
        }

        void Answer(Form dialog)
        {
            string answer = Captions.Count < answers.Length ? answers[Captions.Count] : null;
            Captions.Add(dialog.Text);
            if (Seen != null)
                Seen(dialog);
            if (answer == null)
            {
                dialog.DialogResult = DialogResult.Cancel;
                return;
            }
            if (answer.IndexOf(Path.DirectorySeparatorChar) >= 0)
            {
                Descendants(dialog).OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = answer;
                answer = Descendants(dialog).OfType<Button>().Any(b => b.Text == "Save") ? "Save" : "Open";
            }
            Descendants(dialog).OfType<Button>().First(b => b.Text.Replace("&", "") == answer).PerformClick();
        }

        static IEnumerable<Control> Descendants(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                yield return child;
                foreach (Control inner in Descendants(child))
                    yield return inner;
            }
        }

        /// <summary>Pumps messages until the condition holds or the time is up; returns the condition.</summary>
        public static bool PumpUntil(Func<bool> condition, int milliseconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition() && watch.ElapsedMilliseconds < milliseconds)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return condition();
        }

        public void Dispose()
        {
            timer.Dispose();
        }
    }
}

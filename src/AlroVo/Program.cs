using System;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using AlroVo.Helpers;
using AlroVo.Properties;

namespace AlroVo
{
    static class Program
    {
        /// <summary>
        /// Attaches the loader of the embedded dependencies before anything else; the rest runs in
        /// Start, so no dependency is loaded while Main is compiled.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Costura.AssemblyLoader.Attach(true);
            Start(args);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static void Start(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            Settings.Default.ProgramStartCount++;
            if (Settings.Default.UniqueId == Guid.Empty)
            {
                Settings.Default.UniqueId = Guid.NewGuid();
            }
            Settings.Default.Save();

            ThemeHelper.ApplyFromSettings();

            MainForm mainForm = new MainForm(args.Length > 0 ? args[0] : null);
            ThemeHelper.ConfigureSystemThemeMonitoring(mainForm);
            Application.Run(mainForm);
        }
    }
}

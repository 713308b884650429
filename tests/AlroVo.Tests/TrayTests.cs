using System.Linq;
using System.Windows.Forms;
using AlroVo.Properties;
using AlroVo.Tray;
using Xunit;

namespace AlroVo.Tests
{
    public class TrayTests
    {
        [Fact]
        public void TheTrayHoldsTheWindowAndOpenBringsItBack()
        {
            using (new TempAppData())
            using (LocalUpdateServer server = new LocalUpdateServer("1.0.0.0"))
            using (SettingsSnapshot settings = new SettingsSnapshot("UpdateUrl", "ShowTipAtStartup", "WindowLocation", "WindowSize"))
            {
                Settings.Default["UpdateUrl"] = server.Url;
                Settings.Default.ShowTipAtStartup = false;
                MainForm main = new MainForm(null);
                try
                {
                    main.Show();
                    // What minimising does; without a window manager nothing minimises here.
                    main.ShowInTray(true);
                    Assert.False(main.Visible);

                    // The tray menu's first item is Open.
                    new ContextMenus().Create().Items[0].PerformClick();
                    Assert.True(main.Visible);
                    Assert.Equal(FormWindowState.Normal, main.WindowState);
                }
                finally
                {
                    // The update check the window started on showing is over once the server has
                    // answered it (1.0.0.0 is not newer); till then it could reach the next test.
                    DialogAnswerer.PumpUntil(() => server.Requests.Any(), 20000);
                    settings.Dispose();
                    main.Close();
                    main.Dispose();
                }
            }
        }
    }
}

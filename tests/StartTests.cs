using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace CALVABEX.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartOpensTheMainWindowAndSavesTheAppInfo()
        {
            using (var p = new Player())
            {
                Assert.StartsWith("Jordan's DVD Payer.NET v", Player.Ui(() => p.Form.Text));
                var tips = p.Get<ToolTip>("toolTip1");
                // Some buttons sit one level down in their own panels, so those are expanded once.
                var buttons = Player.Ui(() => p.Get<Panel>("panel1").Controls.Cast<Control>()
                    .SelectMany(c => c is Panel ? c.Controls.Cast<Control>() : new[] { c }).OfType<Button>()
                    .Select(b => tips.GetToolTip(b)).ToList());
                Assert.Equal(10, buttons.Count);
                // Every button needs a tooltip, and an empty string means one was left unset.
                Assert.DoesNotContain("", buttons);
                Assert.Equal(10, Player.Ui(() => p.Get<StatusBar>("statusBar1").Panels.Count));
                Assert.NotNull(Player.Ui(() => p.Get<PictureBox>("pictureBox1").Image));
                // the default system menu has seven items: RemoveSystemMenuItems took two
                int menu = Player.Ui(() => MainForm.GetSystemMenu(p.Form.Handle.ToInt32(), false)).ToInt32();
                Assert.Equal(5, MainForm.GetMenuItemCount(menu).ToInt32());
                // An empty CmdArg is saved because no argument was given.
                Assert.Contains("Version=1.0.0\n", p.Ini);
                Assert.Contains("CmdArg=\n", p.Ini);
                Assert.True(Player.Ui(() => p.Form.Visible));
            }
        }

        [Fact]
        public void RegistersButtonShowsAndHidesTheRegistersWindow()
        {
            using (var p = new Player())
            {
                var log = p.Get<Form>("logForm");
                p.Click("btnRegisters");
                Assert.True(Player.Ui(() => log.Visible));
                p.Click("btnRegisters");
                Assert.False(Player.Ui(() => log.Visible));
                // its own close box hides it, so the button shows it again
                p.Click("btnRegisters");
                Player.Ui(() => log.Close());
                Assert.False(Player.Ui(() => log.IsDisposed || log.Visible));
                p.Click("btnRegisters");
                Assert.True(Player.Ui(() => log.Visible));
            }
        }

        [Fact]
        public void ExitSavesTheRegistersWindowForTheNextStart()
        {
            string dir;
            using (var p = new Player())
            {
                p.Click("btnRegisters");
                p.Click("btnExit");
                Assert.True(Player.Ui(() => p.Form.IsDisposed));
                Assert.Contains("RegWinVisible=1", p.Ini);
                // The next Player reuses this folder, and with it the saved ini.
                dir = p.Dir;
            }
            using (var p = new Player(dir: dir))
            {
                Assert.True(Player.Ui(() => p.Get<Form>("logForm").Visible));
                p.Click("btnRegisters");
                p.Click("btnExit");
                Assert.Contains("RegWinVisible=0", p.Ini);
            }
        }

        [Fact]
        public void BrowseStartsInTheLastDvdFolderAndCancelChangesNothing()
        {
            using (var p = new Player())
            {
                System.IO.File.WriteAllText(System.IO.Path.Combine(p.Dir, "IFOHelper.ini"), "");
                // A file path is stored, yet both the dialog title and the ini show only its
                // folder.
                Player.Ui(() => IniFile.SetIniPath("LastDVD", p.Dir + "/VIDEO_TS.IFO"));
                Player.Later(() => p.Get<Button>("btnfolder").PerformClick());
                var dialog = Player.OpenForm("Open Media File");
                Assert.Equal("Open Media File...(" + p.Dir + ")", Player.Ui(() => dialog.Text));
                Player.Ui(() => dialog.Close());
                Player.WaitFor(() => !dialog.Visible);
                Assert.Equal(PlayState.NoGraph, p.Get<PlayState>("playState"));
                // Cancelling the dialog must leave both the graph state and LastDVD as they were.
                Assert.Contains("LastDVD=" + p.Dir + "\n", p.Ini);
            }
        }
    }
}

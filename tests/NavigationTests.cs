using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DirectShow;
using Xunit;

namespace CALVABEX.Tests
{
    public class NavigationTests
    {
        /// <summary>
        /// Left button, one click, no wheel delta: the same arguments the form's mouse handlers get
        /// from a real click.
        /// </summary>
        static MouseEventArgs Mouse(int x, int y) => new MouseEventArgs(MouseButtons.Left, 1, x, y, 0);

        // a point of the last menu button: the buttons are bands of the video window
        static MouseEventArgs LastButton(Player p) => Mouse(10, Player.Ui(() => p.Get<Panel>("panel1").Top) - 1);

        [Fact]
        public void NextAndPreviousChapterCompleteTheirCommands()
        {
            using (var p = Player.WithDisc(false, true, 0, 2))
            {
                p.Click("btnnextChap");
                // Chapter 2 alone can show before the command completes, so the wait also needs
                // pendingCmd cleared; the held command is then released.
                Player.WaitFor(() => p.Status(1) == "2" && !p.Get<bool>("pendingCmd"));
                Assert.Null(p.Get<DvdCmdHolder>("cmdContext").Cmd);
                Assert.Equal(2, Player.Ui(() => p.Get<NumericUpDown>("ChapterSelector").Value));
                p.Click("btnnextChap");
                // The title has only two chapters, so a further next must leave chapter 2. A wait
                // cannot prove that nothing changed, so a fixed pause gives a wrong step time to
                // show.
                Thread.Sleep(300);
                Assert.Equal("2", p.Status(1));
                p.Click("btnprevChap");
                Player.WaitFor(() => p.Status(1) == "1" && !p.Get<bool>("pendingCmd"));
            }
        }

        [Fact]
        public void ChapterSelectorPlaysTheChosenChapterOnlyInATitle()
        {
            using (var p = Player.WithDisc(false, true, 0, 3))
            {
                var selector = p.Get<NumericUpDown>("ChapterSelector");
                Assert.True(Player.Ui(() => selector.Visible));
                Assert.Equal(3, Player.Ui(() => selector.Maximum));
                Player.Ui(() => selector.Value = 3);
                Player.WaitFor(() => p.Status(1) == "3");
                p.Click("btnDiskMenu");
                // The chapter selector belongs to a title and hides once a menu domain is entered.
                Player.WaitFor(() => !selector.Visible);
            }
        }

        [Fact]
        public void DiscMenuButtonsAreSelectedAndActivatedWithTheMouse()
        {
            using (var p = Player.WithDisc(false, true, 0, 3, 2))
            {
                Player.Ui(() => p.Get<NumericUpDown>("ChapterSelector").Value = 3);
                Player.WaitFor(() => p.Status(1) == "3");
                p.Click("btnDiskMenu");
                Player.WaitFor(() => p.Status(5) == "VMG-Menu");
                // In a menu the first two status panels show the current button and the button
                // count, as their tooltips confirm.
                Assert.Equal(new[] { "1", "2" }, new[] { p.Status(0), p.Status(1) });
                Assert.Equal(new[] { "Current Button", "Number of Buttons" },
                    Player.Ui(() => p.Get<StatusBar>("statusBar1").Panels.Cast<StatusBarPanel>().Take(2).Select(s => s.ToolTipText)));
                Assert.Contains("Navigated to Menu", p.Log);
                Assert.False(Player.Ui(() => p.Get<Button>("btnnextChap").Enabled || p.Get<Button>("btnprevChap").Enabled));
                // Cursor.Current is read on the UI thread right after the handler, before any
                // later move can reset it.
                Assert.Equal(Cursors.Hand, Player.Ui(() => { p.Call("MainForm_MouseMove", null, LastButton(p)); return Cursor.Current; }));
                // Hovering also selects the button under the pointer, the last of the two.
                Player.WaitFor(() => p.Status(0) == "2");
                p.Call("MainForm_MouseDown", null, LastButton(p));
                Player.WaitFor(() => p.Status(5) == "Title" && p.Status(0) == "2");
                Assert.Contains("Navigated from Menu", p.Log);
                // the title of 2 chapters starts at its first, though chapter 3 was playing before
                Thread.Sleep(300);
                Assert.Equal("1", p.Status(1));
            }
        }

        [Fact]
        public void RootMenuPlaysTheChosenChapterOfTheTitle()
        {
            using (var p = Player.WithDisc(false, true, 0, 3))
            {
                p.Click("btnnextChap");
                Player.WaitFor(() => p.Status(1) == "2");
                p.Click("btnRootMenu");
                // In the root menu panel 1 counts buttons, so "3" means one button per chapter of
                // this title.
                Player.WaitFor(() => p.Status(5) == "VTS-Menu" && p.Status(1) == "3");
                p.Call("MainForm_MouseDown", null, LastButton(p));
                Player.WaitFor(() => p.Status(5) == "Title");
                Thread.Sleep(300);
                // the domain change to the title must not play chapter 1 over the chosen one
                Assert.Equal("3", p.Status(1));
                Assert.Equal(3, Player.Ui(() => p.Get<NumericUpDown>("ChapterSelector").Value));
            }
        }

        [Fact]
        public void RegistersWindowShowsTheSystemAndGeneralRegisters()
        {
            using (var p = Player.WithDisc(false, true, 0, 3, 2))
            {
                p.Click("btnnextChap");
                Player.WaitFor(() => p.Labels.Contains("SPRM  Title 1  Chapter 2  Audio 0  SubPic 0  Angle 1  Button 0"));
                // All sixteen general registers stay zero on this disc.
                Assert.Contains("GPRM  " + string.Join(" ", Enumerable.Repeat(0, 16)), p.Labels);
                p.Click("btnDiskMenu");
                Player.WaitFor(() => p.Labels.Any(l => l.EndsWith("Button 1")));
                // The registers label keeps updating in the menu only while this timer runs.
                Assert.True(Player.Ui(() => p.Get<System.Windows.Forms.Timer>("timer1").Enabled));
            }
        }
    }
}

using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DirectShow;
using Xunit;

namespace CALVABEX.Tests
{
    public class PlaybackTests
    {
        /// <summary>
        /// Flattens the control tree, parent first, because the dialog's file name box sits inside
        /// nested controls.
        /// </summary>
        static Control[] All(Control c) => c.Controls.Cast<Control>().SelectMany(All).Prepend(c).ToArray();

        [Fact]
        public void BrowseOpensTheDvdAndShowsItInTheStatusBar()
        {
            using (var p = new Player())
            {
                string ifo = Disc.Make(p.Dir, false, true, 0, 3, 2);
                // The click blocks in a modal dialog, so it is queued, and OpenForm waits for that
                // dialog to appear.
                Player.Later(() => p.Get<Button>("btnfolder").PerformClick());
                var dialog = Player.OpenForm("Open Media File");
                Player.Ui(() => {
                    All(dialog).OfType<ComboBox>().First(c => c.Text == "VIDEO_TS.IFO").Text = ifo;
                    All(dialog).OfType<Button>().First(b => b.Text == "Open").PerformClick();
                });
                Player.WaitFor(() => p.Status(5) == "Title");
                // Only the folder is stored, not the IFO file. The trailing newline makes sure the
                // whole value matched.
                Assert.Contains("LastDVD=" + Path.GetDirectoryName(ifo) + "\n", p.Ini);
                Assert.False(Player.Ui(() => p.Get<Panel>("LogoPanel").Visible));
                Assert.Equal(SystemColors.ControlDark, Player.Ui(() => p.Get<Button>("btnplay").BackColor));
                // Panel 2, the elapsed time, keeps changing and is left out; the other nine panels
                // are fixed for this disc.
                Assert.Equal(new[] { "1", "1", "01:02:45:00", "Playing", "Title", "720x576", "16:9", "25 fps", "MPEG-2" },
                    Enumerable.Range(0, 10).Where(i => i != 2).Select(p.Status));
            }
        }

        [Fact]
        public void CommandLinePlaysAVideoTsIfoAndIgnoresAnyOtherPath()
        {
            using (var p = Player.WithDisc(false, true, 0, 3))
                Assert.Equal(PlayState.Playing, p.Get<PlayState>("playState"));
            string dir = Player.NewDir();
            string vts = Path.Combine(Path.GetDirectoryName(Disc.Make(dir, false, true, 0, 3)), "VTS_01_0.IFO");
            using (var p = new Player(vts, dir))
                Assert.Equal(PlayState.NoGraph, p.Get<PlayState>("playState"));
        }

        [Fact]
        public void BothFirstPlayCasesStartTitleOne()
        {
            foreach (bool firstPlay in new[] { false, true })
                using (var p = Player.WithDisc(firstPlay, true, 0, 3))
                {
                    Assert.Equal(firstPlay, p.Log.Contains("Navigated to First Play Domain"));
                    Assert.Contains("Navigated to Title 1", p.Log);
                }
        }

        [Fact]
        public void PausePlayAndStopFollowThePlayState()
        {
            using (var p = Player.WithDisc(false, true, 0, 3))
            {
                p.Click("btnpause");
                Assert.Equal(PlayState.Paused, p.Get<PlayState>("playState"));
                Assert.Equal(SystemColors.ControlDark, Player.Ui(() => p.Get<Button>("btnpause").BackColor));
                p.Click("btnplay");
                Assert.Equal("Playing", p.Status(4));
                p.Click("btnstop");
                Assert.Equal("Stopped", p.Status(4));
                Assert.True(Player.Ui(() => p.Get<Panel>("LogoPanel").Visible));
                // Stop changes the state at once, but the domain reaches "Stop" only later.
                Player.WaitFor(() => p.Status(5) == "Stop");
                p.Click("btnplay");
                // Play after stop starts title 1 again, so its log entry appears a second time.
                Player.WaitFor(() => p.Log.Count(l => l == "Navigated to Title 1") == 2 && p.Status(5) == "Title");
                Assert.False(Player.Ui(() => p.Get<Panel>("LogoPanel").Visible));
            }
        }

        [Fact]
        public void ElapsedTimeCountsWhilePlayingAndStandsWhilePaused()
        {
            using (var p = Player.WithDisc(false, true, 0, 3))
            {
                // The time is zero-padded and fixed-width, so an ordinal compare orders it.
                // "00:00:01:00" means at least a second has run.
                Player.WaitFor(() => string.CompareOrdinal(p.Status(2), "00:00:01:00") >= 0);
                p.Click("btnpause");
                string paused = p.Status(2);
                // Longer than a second, so a clock that kept counting would change the shown
                // value.
                Thread.Sleep(1500);
                Assert.Equal(paused, p.Status(2));
            }
        }

        [Fact]
        public void EventLogNamesTheNavigationAndTheStreams()
        {
            using (var p = Player.WithDisc(false, false, 0, 3))
            {
                Player.WaitFor(() => p.Log.Contains("Navigated to Chapter 1"));
                Assert.Contains("Navigated to Title Domain", p.Log);
                Assert.Contains("Audio Stream now 0 (English)", p.Log);
                Assert.Contains("SubPic Stream now -1 (not set)", p.Log);
                Assert.Contains("Prohibited 0x00000000: ", p.Labels);
            }
        }

        [Fact]
        public void ANonDvdShowsTheErrorAndAMissingTitleSetStopsPlayback()
        {
            string dir = Player.NewDir();
            File.WriteAllText(Path.Combine(dir, "VIDEO_TS.IFO"), "not a DVD");
            using (var p = new Player(Path.Combine(dir, "VIDEO_TS.IFO"), dir))
            {
                var box = Player.OpenForm("DVDPlayer.NET");
                // A message box's text can only be read through its private field.
                Assert.StartsWith("Could not get interfaces", Player.Ui(() => (string)box.GetType().GetField("msgbox_text",
                    System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(box)));
                Player.Ui(() => box.Close());
                Player.WaitFor(() => !box.Visible);
                Assert.Equal(PlayState.NoGraph, p.Get<PlayState>("playState"));
                // After the failed open the player returns to its idle state and can browse again.
                Assert.True(Player.Ui(() => p.Get<Button>("btnfolder").Enabled && p.Get<Panel>("LogoPanel").Visible));
            }
            using (var p = Player.WithDisc(false, true, 1, 3))
            {
                Player.WaitFor(() => p.Log.Contains("Error: Error opening a file"));
                // This disc fails when a file is opened during playback, and the player ends
                // Stopped rather than NoGraph.
                Assert.Equal(PlayState.Stopped, p.Get<PlayState>("playState"));
            }
        }

        [Fact]
        public void TheVideoWindowFollowsTheClientAreaAboveTheButtons()
        {
            using (var p = Player.WithDisc(false, true, 0, 3, 2))
            {
                Player.Ui(() => p.Form.ClientSize = new Size(400, 300));
                Thread.Sleep(500);  // the window manager may size it again
                p.Click("btnDiskMenu");
                Player.WaitFor(() => p.Status(5) == "VMG-Menu");
                var info = p.Get<IDvdInfo2>("dvdInfo");
                // the two menu buttons are bands of the video window
                Assert.Equal(new[] { 2, 0, 0 }, Player.Ui(() => {
                    var area = new Rectangle(0, 0, p.Form.ClientRectangle.Right, p.Get<Panel>("panel1").Top);
                    return new[] { new Point(area.Right - 1, area.Bottom - 1), new Point(area.Right - 1, area.Bottom), new Point(area.Right, 0) }
                        .Select(pt => { int b = 0; info.GetButtonAtPosition(new DsPoint { X = pt.X, Y = pt.Y }, ref b); return b; }).ToArray();
                }));
            }
        }

        [Fact]
        public void ClosingWhilePlayingReleasesEveryInterface()
        {
            using (var p = Player.WithDisc(false, true, 0, 3))
            {
                Player.Ui(() => p.Form.Close());
                // Closing disposes the form, and the graph must be gone, not only stopped.
                Assert.True(Player.Ui(() => p.Form.IsDisposed));
                Assert.Null(p.Get<object>("dvdGraph"));
                Assert.Equal(PlayState.NoGraph, p.Get<PlayState>("playState"));
            }
        }
    }
}

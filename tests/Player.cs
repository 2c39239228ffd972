using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using CALVABEX;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CALVABEX.Tests
{
    /// <summary>The player started as from its start command, in a folder of its own, on one UI thread.</summary>
    sealed class Player : IDisposable
    {
        static Control pump;
        public readonly MainForm Form;
        public readonly string Dir;

        static Player()
        {
            // the UI thread must not touch this class's statics while this constructor waits
            var ready = new ManualResetEvent(false);
            Control control = null;
            var thread = new Thread(() => {
                control = new Control();
                control.CreateControl();
                ready.Set();
                Application.Run();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            ready.WaitOne();
            pump = control;
        }

        public static string NewDir() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "player-" + Guid.NewGuid())).FullName;

        /// <summary>The player started with the VIDEO_TS.IFO path of a disc made by Disc.Make, once it plays a title.</summary>
        public static Player WithDisc(bool firstPlay, bool subpictures, int missingSet, params int[] chapters)
        {
            string dir = NewDir();
            var p = new Player(Disc.Make(dir, firstPlay, subpictures, missingSet, chapters), dir);
            if (missingSet == 0)
                WaitFor(() => p.Status(5) == "Title");
            return p;
        }

        public Player(string args = "", string dir = null)
        {
            Dir = dir ?? NewDir();
            Environment.CurrentDirectory = Dir;
            Form = Ui(() => { var f = new MainForm(args); f.Show(); return f; });
            WaitFor(() => Get<bool>("activated"));
        }

        public static T Ui<T>(Func<T> f) => (T)pump.Invoke(f);
        public static void Ui(Action a) => pump.Invoke(a);
        public static void Later(Action a) => pump.BeginInvoke(a);

        public T Get<T>(string field) => Ui(() => (T)typeof(MainForm).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form));
        public void Click(string button) => Ui(() => Get<Button>(button).PerformClick());
        public object Call(string method, params object[] args) => Ui(() => typeof(MainForm).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Form, args));
        public string[] Log => Ui(() => Get<RegistersForm>("logForm").Controls.OfType<ListBox>().Single().Items.Cast<string>().ToArray());
        /// <summary>The registers window's lines: SPRM, GPRM and the prohibited user operations.</summary>
        public string[] Labels => Ui(() => Get<RegistersForm>("logForm").Controls.Cast<Control>().SelectMany(c => c.Controls.OfType<Label>()).Select(l => l.Text).ToArray());
        /// <summary>The text of the status bar's panel at that place: title, chapter, elapsed, total, status, domain, resolution, aspect, frame rate, compression.</summary>
        public string Status(int panel) => Ui(() => Get<StatusBar>("statusBar1").Panels[panel].Text);
        public string Ini => File.ReadAllText(Path.Combine(Dir, "IFOHelper.ini"));

        public static void WaitFor(Func<bool> done, int seconds = 10)
        {
            for (var end = DateTime.Now.AddSeconds(seconds); !Ui(done); Thread.Sleep(50))
                Assert.True(DateTime.Now < end, "timed out");
        }

        /// <summary>The open form whose title starts with the text, once it shows.</summary>
        public static Form OpenForm(string title)
        {
            Form found = null;
            WaitFor(() => (found = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f.Text.StartsWith(title))) != null);
            return found;
        }

        public void Dispose()
        {
            Ui(() => { if (!Form.IsDisposed) Form.Close(); });
        }
    }
}

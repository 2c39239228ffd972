// Stand-in for DirectShow's DVD graph builder, DVD navigator, filter graph and video renderer.
// It plays nothing: it reads the disc's structure from the VIDEO_TS folder (VIDEO_TS.IFO and the
// VTS_nn_0.IFO files) and answers the player's commands with the events a navigator sends,
// posted to the window given to SetNotifyWindow. The player reaches it through COM activation
// of the DVD graph builder's class id (ComBridge).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace DirectShow
{
    internal sealed class DvdNavigator : IDvdGraphBuilder, IGraphBuilder, IMediaControl, IMediaEventEx, IVideoFrameStep, IVideoWindow, IDvdControl2, IDvdInfo2
    {
        const int S_OK = 0;
        const int E_NOINTERFACE = unchecked((int)0x80004002);
        const int E_ABORT = unchecked((int)0x80004004);
        const int E_INVALIDARG = unchecked((int)0x80070057);
        const int VFW_E_DVD_OPERATION_INHIBITED = unchecked((int)0x80040276);
        const int VFW_E_DVD_INVALIDDOMAIN = unchecked((int)0x80040277);
        const int VFW_E_DVD_NO_BUTTON = unchecked((int)0x80040278);
        const int VFW_E_DVD_RENDERFAIL = unchecked((int)0x8004027A);
        // prohibited in menus: chapter play, previous and next chapter
        const int MenuUops = 0x02 | 0x40 | 0x80;

        sealed class Title { public int Angles, Chapters, TitleSet, InSet; }
        sealed class Command : IDvdCmd { }

        // the disc
        string folder;
        bool firstPlay;
        readonly List<Title> titles = new List<Title>();
        int[] audio, subpicture;    // language LCIDs
        DvdVideoAttributes video;

        // the navigator
        DvdDomain domain = DvdDomain.AM_DVD_STOP_DOMAIN;
        int title, chapter, buttons, button, audioStream, subpictureStream;
        DvdHMSFTimeCode titleTime;
        int titleFps = 25;
        bool started, running, timeEvents, resetOnStop;
        readonly Stopwatch clock = new Stopwatch();
        long steppedFrames;
        int lastCommand;
        readonly Dictionary<int, IDvdCmd> commands = new Dictionary<int, IDvdCmd>();

        // the event queue and the window it is announced to
        readonly Queue<int[]> events = new Queue<int[]>();
        Control notifyWindow;
        IntPtr notifyHandle;
        int notifyMessage;
        readonly System.Threading.Timer ticker;

        // the video window
        IntPtr owner, drain;
        int style, visible, fullScreen;
        Rectangle position;

        public DvdNavigator()
        {
            this.ticker = new System.Threading.Timer(this.Tick, null, 1000, 1000);
        }

        static int U16(byte[] b, int at) { return b[at] << 8 | b[at + 1]; }
        static int U32(byte[] b, int at) { return b[at] << 24 | b[at + 1] << 16 | b[at + 2] << 8 | b[at + 3]; }
        static byte Bcd(int v) { return (byte)((v >> 4) * 10 + (v & 15)); }

        /// <summary>The file of a path whose case may differ from the disc's, as on Windows.</summary>
        static string Resolve(string path)
        {
            string found = "/";
            foreach (string part in Path.GetFullPath(path).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                found = Directory.Exists(found) ? Directory.GetFileSystemEntries(found)
                    .FirstOrDefault(e => string.Equals(Path.GetFileName(e), part, StringComparison.OrdinalIgnoreCase)) : null;
                if (found == null)
                    return null;
            }
            return File.Exists(found) ? found : null;
        }

        /// <summary>An information file of the disc, or null when it is missing or of another kind.</summary>
        byte[] ReadIfo(string name, string kind)
        {
            string file = Resolve(Path.Combine(this.folder, name));
            byte[] data = file == null ? null : File.ReadAllBytes(file);
            return data != null && data.Length >= 0x200 && Encoding.ASCII.GetString(data, 0, 12) == kind ? data : null;
        }

        static int[] Languages(byte[] b, int countAt, int size)
        {
            var lcids = new int[U16(b, countAt)];
            for (int i = 0; i < lcids.Length; i++)
            {
                try { lcids[i] = new CultureInfo(Encoding.ASCII.GetString(b, countAt + 2 + i * size + 2, 2)).LCID; }
                catch (ArgumentException) { lcids[i] = 0; }
            }
            return lcids;
        }

        void Post(EventCode code, int param1 = 0, int param2 = 0)
        {
            Control window;
            lock (this.events)
            {
                this.events.Enqueue(new[] { (int)code, param1, param2 });
                window = this.notifyWindow;
            }
            if (window == null)
                return;
            IntPtr hwnd = this.notifyHandle;
            int msg = this.notifyMessage;
            try
            {
                window.BeginInvoke((MethodInvoker)delegate {
                    Message m = Message.Create(hwnd, msg, IntPtr.Zero, IntPtr.Zero);
                    window.WindowTarget.OnMessage(ref m);
                });
            }
            catch (InvalidOperationException) { }  // the window is gone
        }

        // the time played in this title, each second while running
        void Tick(object state)
        {
            lock (this)
            {
                if (!this.running || !this.timeEvents || this.domain != DvdDomain.AM_DVD_TITLE_DOMAIN)
                    return;
                long frames = (long)(this.clock.Elapsed.TotalSeconds * this.titleFps) + this.steppedFrames;
                long seconds = frames / this.titleFps;
                this.Post(EventCode.EC_DVD_CURRENT_HMSF_TIME, BitConverter.ToInt32(new[] {
                    (byte)(seconds / 3600), (byte)(seconds / 60 % 60), (byte)(seconds % 60), (byte)(frames % this.titleFps) }, 0));
            }
        }

        int StartTitle(int number)
        {
            if (number < 1 || number > this.titles.Count)
                return E_INVALIDARG;
            Title t = this.titles[number - 1];
            byte[] vts = this.ReadIfo(string.Format("VTS_{0:00}_0.IFO", t.TitleSet), "DVDVIDEO-VTS");
            if (vts == null)
            {
                this.Post(EventCode.EC_DVD_WARNING, 4);     // file open error
                return S_OK;
            }
            if (t.Chapters == 0)
            {
                this.Post(EventCode.EC_DVD_ERROR, 3);       // not authored to the specification
                return S_OK;
            }
            int table = U32(vts, 0xCC) * 2048;
            int chain = table + U32(vts, table + 8 + (t.InSet - 1) * 8 + 4);
            this.titleTime = new DvdHMSFTimeCode { Hours = Bcd(vts[chain + 4]), Minutes = Bcd(vts[chain + 5]), Seconds = Bcd(vts[chain + 6]), Frames = Bcd(vts[chain + 7] & 0x3F) };
            this.titleFps = vts[chain + 7] >> 6 == 1 ? 25 : 30;
            this.title = number;
            this.domain = DvdDomain.AM_DVD_TITLE_DOMAIN;
            this.buttons = this.button = 0;
            this.audioStream = this.audio.Length > 0 ? 0 : -1;
            this.subpictureStream = this.subpicture.Length > 0 ? 0 : -1;
            this.clock.Reset();
            this.steppedFrames = 0;
            if (this.running)
                this.clock.Start();
            this.Post(EventCode.EC_DVD_TITLE_CHANGE, number);
            this.Post(EventCode.EC_DVD_DOMAIN_CHANGE, (int)DvdDomain.AM_DVD_TITLE_DOMAIN);
            if (t.Angles > 1)
                this.Post(EventCode.EC_DVD_ANGLE_CHANGE, t.Angles, 1);
            this.Post(EventCode.EC_DVD_AUDIO_STREAM_CHANGE, this.audioStream);
            this.Post(EventCode.EC_DVD_SUBPICTURE_STREAM_CHANGE, this.subpictureStream);
            this.StartChapter(1);
            this.Post(EventCode.EC_DVD_VALID_UOPS_CHANGE, 0);
            return S_OK;
        }

        int StartChapter(int number)
        {
            this.chapter = number;
            this.Post(EventCode.EC_DVD_CHAPTER_START, number);
            return S_OK;
        }

        void ShowButtons(DvdDomain menu, int count)
        {
            this.domain = menu;
            this.buttons = count;
            this.button = 1;
            this.Post(EventCode.EC_DVD_DOMAIN_CHANGE, (int)menu);
            this.Post(EventCode.EC_DVD_BUTTON_CHANGE, count, 1);
            this.Post(EventCode.EC_DVD_VALID_UOPS_CHANGE, MenuUops);
        }

        /// <summary>The button under a point of the video window: equal horizontal bands, 0 for none.</summary>
        int ButtonAt(DsPoint point)
        {
            if (this.buttons == 0 || !this.position.Contains(point.X, point.Y))
                return 0;
            // Equal bands stand in for the disc's button areas. For example, with height 300 and 3
            // buttons, a point 150 below the top gives 1 + 150 * 3 / 300 = 2.
            return 1 + (point.Y - this.position.Top) * this.buttons / this.position.Height;
        }

        /// <summary>Runs a DVD command; a holder gets the command object, SendEvents announces its start and end.</summary>
        int Execute(DvdCmdFlags flags, DvdCmdHolder holder, Func<int> command)
        {
            lock (this)
            {
                int hr = command();
                if (hr < 0 || holder == null && (flags & DvdCmdFlags.DVD_CMD_FLAG_SendEvents) == 0)
                    return hr;
                IDvdCmd cmd = ComBridge.ComObject<IDvdCmd>(new Command());
                if (holder != null)
                    holder.Cmd = cmd;
                if ((flags & DvdCmdFlags.DVD_CMD_FLAG_SendEvents) != 0)
                {
                    int id = ++this.lastCommand;
                    this.commands[id] = cmd;
                    // The start and end events are posted together after the command has already
                    // run, and DVD_CMD_FLAG_Block is never looked at; the real navigator sends
                    // EC_DVD_CMD_END only when the command completes.
                    this.Post(EventCode.EC_DVD_CMD_START, id);
                    this.Post(EventCode.EC_DVD_CMD_END, id, 0);
                }
                return hr;
            }
        }

        // IDvdGraphBuilder
        public int RenderDvdVideoVolume(string path, AMDvdGraphFlags flags, ref AMDvdRenderStatus status)
        {
            string file = path == null ? null : Resolve(path);
            this.folder = file == null ? null : Path.GetDirectoryName(file);
            byte[] vmg = file == null ? null : this.ReadIfo(Path.GetFileName(file), "DVDVIDEO-VMG");
            if (vmg == null)
                return VFW_E_DVD_RENDERFAIL;
            try
            {
                this.firstPlay = U32(vmg, 0x84) != 0;
                int table = U32(vmg, 0xC4) * 2048;
                for (int i = 0, at = table + 8; i < U16(vmg, table); i++, at += 12)
                    this.titles.Add(new Title { Angles = vmg[at + 1], Chapters = U16(vmg, at + 2), TitleSet = vmg[at + 6], InSet = vmg[at + 7] });
                int v = U16(vmg, 0x100);
                bool pal = (v >> 12 & 3) == 1;
                int resolution = v >> 3 & 3;
                this.video = new DvdVideoAttributes {
                    Compression = (v >> 14 & 3) == 0 ? DvdVideoCompression.Mpeg1 : DvdVideoCompression.Mpeg2,
                    FrameRate = pal ? 25 : 30,
                    SourceResolutionX = new[] { 720, 704, 352, 352 }[resolution],
                    SourceResolutionY = (pal ? 576 : 480) / (resolution == 3 ? 2 : 1),
                    AspectX = (v >> 10 & 3) == 3 ? 16 : 4,
                    AspectY = (v >> 10 & 3) == 3 ? 9 : 3,
                };
                this.audio = Languages(vmg, 0x102, 8);
                this.subpicture = Languages(vmg, 0x154, 6);
            }
            catch (IndexOutOfRangeException)
            {
                return VFW_E_DVD_RENDERFAIL;
            }
            return S_OK;
        }

        public int GetDvdInterface(ref Guid riid, ref object dvdInterface)
        {
            if (riid == typeof(IDvdInfo2).GUID)
                dvdInterface = ComBridge.ComObject<object>(this);
            else if (riid == typeof(IDvdControl2).GUID)
                dvdInterface = ComBridge.ComObject<object>(this);
            else if (riid == typeof(IVideoWindow).GUID)
                dvdInterface = ComBridge.ComObject<object>(this);
            else
                return E_NOINTERFACE;
            return S_OK;
        }

        public int GetFiltergraph(ref IGraphBuilder graph)
        {
            graph = ComBridge.ComObject<IGraphBuilder>(this);
            return S_OK;
        }

        // IMediaControl
        public int Run()
        {
            lock (this)
            {
                this.running = true;
                if (this.started)
                {
                    this.clock.Start();
                    return S_OK;
                }
                this.started = true;
                if (!this.firstPlay)
                    this.Post(EventCode.EC_DVD_NO_FP_PGC);
                else
                {
                    this.domain = DvdDomain.AM_DVD_FIRST_PLAY_DOMAIN;
                    this.Post(EventCode.EC_DVD_DOMAIN_CHANGE, (int)DvdDomain.AM_DVD_FIRST_PLAY_DOMAIN);
                    // Title 1 starts directly instead of the disc's first-play program, which the
                    // real navigator runs.
                    this.StartTitle(1);
                }
                return S_OK;
            }
        }

        public int Pause()
        {
            lock (this)
            {
                this.running = false;
                this.clock.Stop();
                return S_OK;
            }
        }

        public int Stop()
        {
            lock (this)
            {
                this.running = false;
                this.clock.Reset();
                if (this.resetOnStop && this.started)
                {
                    this.started = false;
                    // a menu's buttons go with it
                    if (this.buttons > 0)
                        this.Post(EventCode.EC_DVD_BUTTON_CHANGE, 0, 0);
                    this.title = this.chapter = this.buttons = this.button = 0;
                    this.domain = DvdDomain.AM_DVD_STOP_DOMAIN;
                    this.Post(EventCode.EC_DVD_DOMAIN_CHANGE, (int)DvdDomain.AM_DVD_STOP_DOMAIN);
                }
                return S_OK;
            }
        }

        // IMediaEventEx
        public int GetEvent(ref EventCode eventCode, ref int param1, ref int param2, int msTimeout)
        {
            lock (this.events)
            {
                // msTimeout is ignored: an empty queue returns E_ABORT at once, where the real
                // GetEvent waits up to the timeout for an event.
                if (this.events.Count == 0)
                    return E_ABORT;
                int[] e = this.events.Dequeue();
                eventCode = (EventCode)e[0];
                param1 = e[1];
                param2 = e[2];
                return S_OK;
            }
        }

        /// <summary>
        /// Frees nothing; the real method releases parameters that an event allocated, and none of
        /// the events posted here carry such data.
        /// </summary>
        public int FreeEventParams(EventCode eventCode, int param1, int param2) { return S_OK; }

        public int SetNotifyWindow(IntPtr hwnd, int msg, IntPtr instanceData)
        {
            lock (this.events)
            {
                this.notifyWindow = hwnd == IntPtr.Zero ? null : Control.FromHandle(hwnd);
                this.notifyHandle = hwnd;
                this.notifyMessage = msg;
            }
            return S_OK;
        }

        // IVideoFrameStep
        public int CanStep(int multiple, object stepObject) { return S_OK; }

        /// <summary>
        /// This only shifts the time that Tick reports by the stepped frames. No frame is shown,
        /// and unlike the real renderer, no EC_STEP_COMPLETE event is sent.
        /// </summary>
        public int Step(int frames, object stepObject)
        {
            lock (this)
                this.steppedFrames += frames;
            return S_OK;
        }

        // IVideoWindow
        public int put_Owner(IntPtr owner) { this.owner = owner; return S_OK; }
        /// <summary>
        /// These setters only store their values; no window is created, shown, resized or made full
        /// screen, unlike the real video renderer.
        /// </summary>
        public int put_WindowStyle(int style) { this.style = style; return S_OK; }
        public int put_MessageDrain(IntPtr drain) { this.drain = drain; return S_OK; }
        public int put_Visible(int visible) { this.visible = visible; return S_OK; }
        public int put_FullScreenMode(int mode) { this.fullScreen = mode; return S_OK; }
        public int get_FullScreenMode(ref int mode) { mode = this.fullScreen; return S_OK; }

        public int SetWindowPosition(int left, int top, int width, int height)
        {
            this.position = new Rectangle(left, top, width, height);
            return S_OK;
        }

        // IDvdControl2
        public int PlayTitle(int number, DvdCmdFlags flags, DvdCmdHolder cmd)
        {
            return this.Execute(flags, cmd, () => this.StartTitle(number));
        }

        public int PlayChapter(int number, DvdCmdFlags flags, DvdCmdHolder cmd)
        {
            return this.Execute(flags, cmd, () => this.domain != DvdDomain.AM_DVD_TITLE_DOMAIN ? VFW_E_DVD_INVALIDDOMAIN
                : number < 1 || number > this.titles[this.title - 1].Chapters ? E_INVALIDARG : this.StartChapter(number));
        }

        public int PlayNextChapter(DvdCmdFlags flags, DvdCmdHolder cmd)
        {
            return this.Execute(flags, cmd, () => this.domain != DvdDomain.AM_DVD_TITLE_DOMAIN ? VFW_E_DVD_INVALIDDOMAIN
                : this.chapter == this.titles[this.title - 1].Chapters ? VFW_E_DVD_OPERATION_INHIBITED : this.StartChapter(this.chapter + 1));
        }

        public int PlayPrevChapter(DvdCmdFlags flags, DvdCmdHolder cmd)
        {
            return this.Execute(flags, cmd, () => this.domain != DvdDomain.AM_DVD_TITLE_DOMAIN ? VFW_E_DVD_INVALIDDOMAIN
                : this.StartChapter(Math.Max(1, this.chapter - 1)));
        }

        public int PlayForwards(double speed, DvdCmdFlags flags, DvdCmdHolder cmd)
        {
            // The speed is ignored and nothing changes; the real navigator plays forwards at that
            // rate.
            return this.Execute(flags, cmd, () => S_OK);
        }

        public int ShowMenu(DvdMenuId menu, DvdCmdFlags flags, DvdCmdHolder cmd)
        {
            return this.Execute(flags, cmd, () => {
                if (menu == DvdMenuId.DVD_MENU_Title)
                    this.ShowButtons(DvdDomain.AM_DVD_VMGM_DOMAIN, this.titles.Count);
                else if (this.domain == DvdDomain.AM_DVD_TITLE_DOMAIN)
                    this.ShowButtons(DvdDomain.AM_DVD_VTSM_DOMAIN, this.titles[this.title - 1].Chapters);
                else
                    return VFW_E_DVD_INVALIDDOMAIN;
                return S_OK;
            });
        }

        /// <summary>
        /// Succeeds without doing anything, since no EC_DVD_STILL_ON is ever posted here; the real
        /// call ends a still in progress.
        /// </summary>
        public int StillOff() { return S_OK; }

        public int SelectAtPosition(DsPoint point)
        {
            lock (this)
            {
                int b = this.ButtonAt(point);
                if (b == 0)
                    return VFW_E_DVD_NO_BUTTON;
                if (b != this.button)
                    this.Post(EventCode.EC_DVD_BUTTON_CHANGE, this.buttons, this.button = b);
                return S_OK;
            }
        }

        public int ActivateAtPosition(DsPoint point)
        {
            lock (this)
            {
                int b = this.ButtonAt(point);
                if (b == 0)
                    return VFW_E_DVD_NO_BUTTON;
                bool rootMenu = this.domain == DvdDomain.AM_DVD_VTSM_DOMAIN;
                this.buttons = this.button = 0;
                this.Post(EventCode.EC_DVD_BUTTON_CHANGE, 0, 0);
                // A title-menu button starts the title of its number, and a root-menu button
                // starts the chapter of its number; the real navigator runs the button's commands
                // from the disc instead.
                if (!rootMenu)
                    return this.StartTitle(b);
                this.domain = DvdDomain.AM_DVD_TITLE_DOMAIN;
                this.Post(EventCode.EC_DVD_DOMAIN_CHANGE, (int)DvdDomain.AM_DVD_TITLE_DOMAIN);
                this.StartChapter(b);
                this.Post(EventCode.EC_DVD_VALID_UOPS_CHANGE, 0);
                return S_OK;
            }
        }

        public int SetOption(DvdOptionFlag option, bool value)
        {
            if (option == DvdOptionFlag.AM_DVD_HMSF_TimeCodeEvents)
                this.timeEvents = value;
            else if (option == DvdOptionFlag.AM_DVD_ResetOnStop)
                this.resetOnStop = value;
            return S_OK;
        }

        // IDvdInfo2
        public int GetAllSPRMs(short[] registers)
        {
            // Only indices 1 to 5, 7 and 8 are filled, and the angle is 1 in any title whatever
            // the disc's angles. All other registers stay zero, whereas the real navigator reports
            // its full register state.
            Array.Clear(registers, 0, registers.Length);
            registers[1] = (short)this.audioStream;
            registers[2] = (short)this.subpictureStream;
            registers[3] = (short)(this.title > 0 ? 1 : 0);
            registers[4] = (short)this.title;
            registers[5] = (short)(this.title > 0 ? this.titles[this.title - 1].InSet : 0);
            registers[7] = (short)this.chapter;
            registers[8] = (short)(this.button * 1024);
            return S_OK;
        }

        public int GetAllGPRMs(short[] registers)
        {
            // These are always all zero because no disc commands run here; the real navigator
            // returns the values the disc's program has set.
            Array.Clear(registers, 0, registers.Length);
            return S_OK;
        }

        public int GetAudioLanguage(int stream, ref int language)
        {
            if (stream < 0 || stream >= this.audio.Length)
                return E_INVALIDARG;
            language = this.audio[stream];
            return S_OK;
        }

        public int GetSubpictureLanguage(int stream, ref int language)
        {
            if (stream < 0 || stream >= this.subpicture.Length)
                return E_INVALIDARG;
            language = this.subpicture[stream];
            return S_OK;
        }

        public int GetTotalTitleTime(ref DvdHMSFTimeCode totalTime, ref int timeCodeFlags)
        {
            if (this.domain != DvdDomain.AM_DVD_TITLE_DOMAIN)
                return VFW_E_DVD_INVALIDDOMAIN;
            totalTime = this.titleTime;
            timeCodeFlags = this.titleFps == 25 ? 1 : 2;
            return S_OK;
        }

        public int GetNumberOfChapters(int number, ref int chapters)
        {
            if (number < 1 || number > this.titles.Count)
                return E_INVALIDARG;
            chapters = this.titles[number - 1].Chapters;
            return S_OK;
        }

        public int GetCurrentVideoAttributes(ref DvdVideoAttributes attributes)
        {
            // Always gives the attributes read once from VIDEO_TS.IFO, whatever title or menu is
            // current, and returns S_OK with all zeros before a disc is rendered; the real
            // navigator reports the current domain's video.
            attributes = this.video;
            return S_OK;
        }

        public int GetButtonAtPosition(DsPoint point, ref int button)
        {
            button = this.ButtonAt(point);
            return button > 0 ? S_OK : VFW_E_DVD_NO_BUTTON;
        }

        public int GetCmdFromEvent(int cmdId, ref IDvdCmd cmd)
        {
            lock (this)
            {
                if (!this.commands.TryGetValue(cmdId, out cmd))
                    return E_INVALIDARG;
                this.commands.Remove(cmdId);
                return S_OK;
            }
        }
    }
}

/*
 * Plays a DVD-Video volume through the DirectShow DVD navigator and shows it inside this form. A
 * VIDEO_TS.IFO path from the command line or an open dialog is handed to PlayDvd, which builds the
 * graph in GetInterfaces, makes the renderer's window a child of the form and starts playback. The
 * navigator reports events through a private window message that WndProc passes to OnDvdEvent.
 * That handler updates the shared state fields (title, chapter, domain, menu mode, prohibited
 * operations), the status bar and the toolbar. Button handlers send commands through IDvdControl2
 * or IMediaControl and keep playState current, and CloseInterfaces tears the graph down and resets
 * playState to NoGraph so the next Play builds it again.
 */
namespace CALVABEX {
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using DirectShow;

    /// <summary>
    /// Main window of the DVD player.
    /// </summary>
    public partial class MainForm : Form {

        /// <summary>
        /// Removes the last two entries of the window's system menu. The item count is read once,
        /// so the last item (count-1) is removed first; removing count-2 first would shift the last
        /// item down and leave count-1 pointing past the end.
        /// </summary>
        public void RemoveSystemMenuItems(int hWnd) 
        {
            IntPtr pMenu;
            IntPtr nCount;
            pMenu=GetSystemMenu(hWnd,false);
            nCount=GetMenuItemCount(pMenu.ToInt32());
            // MF_BYPOSITION makes the second argument a zero-based index, not a command id.
            RemoveMenu(pMenu.ToInt32(), nCount.ToInt32()-1, MF_BYPOSITION | MF_DISABLED);
            RemoveMenu(pMenu.ToInt32(), nCount.ToInt32()-2, MF_BYPOSITION | MF_DISABLED);
            // The window frame only shows the changed system menu once the menu bar is redrawn.
            DrawMenuBar(hWnd);
        }
        private void MainForm_Load(object sender, EventArgs e)
        {
            // The window handle already exists when Load fires, so the system menu can be changed
            // here.
            RemoveSystemMenuItems(this.Handle.ToInt32());
        }

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.StatusBar statusBar1;
        private System.Windows.Forms.Button btnpause;
        private System.Windows.Forms.Button btnfolder;
        private System.Windows.Forms.Button btnExit;
        private System.Windows.Forms.StatusBarPanel statusBarPanel10;
        private System.Windows.Forms.Button btnRegisters;
        private System.Windows.Forms.Panel LogoPanel;
        private System.Windows.Forms.StatusBarPanel statusBarPanel1;
        private System.Windows.Forms.StatusBarPanel statusBarPanel2;
        private System.Windows.Forms.StatusBarPanel statusBarPanel4;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.StatusBarPanel statusBarPanel6;
        private System.Windows.Forms.NumericUpDown ChapterSelector;
        private System.Windows.Forms.StatusBarPanel statusBarPanel5;
        private System.Windows.Forms.Button btnDiskMenu;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.StatusBarPanel statusBarPanel3;
        private System.Windows.Forms.Button btnRootMenu;
        private System.Windows.Forms.Button btnprevChap;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Button btnplay;
        private System.Windows.Forms.StatusBarPanel statusBarPanel8;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Button btnnextChap;
        private System.Windows.Forms.StatusBarPanel statusBarPanel7;
        private System.Windows.Forms.Button btnstop;
        private System.Windows.Forms.StatusBarPanel statusBarPanel9;
        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.Panel panel2;

		/// <summary>
		/// Set once from the process's current directory and passed to the ini helper.
		/// </summary>
		static string workingDir;
		/// <summary>
		/// Makes the start-up work in MainForm_Activated run only once, because Activated fires
		/// every time the window regains focus.
		/// </summary>
		bool activated;
		/// <summary>
		/// True while a navigator command started with cmdContext still waits for its
		/// EC_DVD_CMD_END; OnCmdComplete ignores completions while it is false.
		/// </summary>
		bool pendingCmd=false;
		 PlayState playState;
		 /// <summary>
		 /// The state that UpdateButtons last drew, so it repaints the toolbar only when playState
		 /// has changed.
		 /// </summary>
		 PlayState lastPlayState;

        /// <summary>
        /// Buttons while a menu with selectable buttons is shown. The mouse handlers only hit-test
        /// and activate buttons in this mode.
        /// </summary>
        MenuMode menuMode; 
        bool fullScreen;
	
        IDvdGraphBuilder dvdGraph=null;
        IDvdControl2 dvdControl=null;
        IDvdInfo2 dvdInfo=null;
		IVideoWindow videoWindow=null;		// video window
    	IGraphBuilder graphBuilder=null;		// the filter graph
        IMediaControl mediaControl=null;
        IMediaEventEx mediaEvent=null;
		IVideoFrameStep frameStep=null;		// frame step interface

		DvdHMSFTimeCode currentTime;	// DVD TimeCode struct
		DvdHMSFTimeCode totalTime;	// last Total Title Duration as DVD TimeCode struct
		int currentTitle;		// current title
		int currentChapter;		// current chapter
		DvdDomain currentDomain;		// current domain
		int currentSubpic;	//current sub-pic id
		int currentAudio;	// current audio stream
		int currentAngle = 0;		// current angle
		int angleCount = 0;		// number of angles
		/// <summary>
		/// Bitmask from EC_DVD_VALID_UOPS_CHANGE; each set bit is an operation the disc currently
		/// forbids.
		/// </summary>
		long prohibitedUops = 0;	// prohibited user operations
		/// <summary>
		/// Raised while code sets ChapterSelector.Value itself, so ChapterSelector_ValueChanged
		/// does not send that chapter back to the navigator.
		/// </summary>
		bool ignoreChapterChange=false;		// ignore chapter updates
	
		/// <summary>
		/// Kept upper-cased so the case-sensitive FindLast test for VIDEO_TS.IFO matches however
		/// the path was typed.
		/// </summary>
		string dvdPath;		// path of the DVD to play

        #region User32.dll Imports

        [DllImport("user32.Dll",EntryPoint="RemoveMenu")]
        public static extern IntPtr RemoveMenu (int hMenu, int nPosition, long  wFlags);

        /// <summary>
        /// Returns the handle to a system submenu identified by uPosition.  
        /// If bRevert is TRUE the menu handle is reset to the default state before the submenu handle is returned.
        /// If bRevert is FALSE the current menu handle is returned.
        /// </summary>
        /// <param name="hWnd">Handle to the menu window</param>
        /// <param name="bRevert">Boolean to specify action - leave as false</param>
        /// <returns>The handle to the menu</returns>
        [DllImport("user32.Dll",EntryPoint="GetSystemMenu")]
        public static extern IntPtr GetSystemMenu(int hWnd, bool bRevert);

        [DllImport("user32.Dll",EntryPoint="GetMenuItemCount")]
        public static extern IntPtr GetMenuItemCount (int hMenu);

        [DllImport("user32.Dll",EntryPoint="DrawMenuBar")]
        public static extern IntPtr DrawMenuBar (int hwnd);

        /// <summary>
        /// Turns a locale id reported for an audio or subpicture stream into text for the log.
        /// </summary>
        [DllImport("IFOHelper.dll",EntryPoint="DecodeLCID")]
        private static extern string DecodeLCID(int LCID);

        [DllImport("IFOHelper.dll",EntryPoint="GetIniString")]
        private static extern string  GetIniString(
            [MarshalAs( UnmanagedType.LPStr)] string  KeyName
            );

        #endregion

		/// <summary>
		/// Win32 menu flags passed to RemoveMenu.
		/// </summary>
		const int MF_BYPOSITION = 0x00000400;
		const int MF_REMOVE = 0x00001000;
		const int MF_DISABLED = 0x00000002;
		/// <summary>
		/// Message id the media event interface posts to this window when navigator events are
		/// queued; WndProc intercepts it.
		/// </summary>
		const int WM_FG_DVDEVENT = 0x8000 + 2;	// App Window Msg
		/// <summary>
		/// Window styles for the video window: a child of the form that does not paint over its
		/// sibling or child windows.
		/// </summary>
		const int WS_CHILD = 0x40000000;
		const int WS_CLIPCHILDREN = 0x02000000;
		const int WS_CLIPSIBLINGS = 0x04000000;
		/// <summary>
		/// Open-dialog filter that shows only the VIDEO_TS.IFO file of a DVD folder.
		/// </summary>
		const string DVD_FILTER = "DVD-Video Files|VIDEO_TS.IFO";

		/// <summary>
		/// Bits of the prohibited-user-operation mask; a set bit means the disc forbids that
		/// operation at the moment.
		/// </summary>
		const long UOP_FLAG_Play_Title_Or_AtTime = 0x00000001;
		const long UOP_FLAG_Play_Chapter = 0x00000002;
		const long UOP_FLAG_Play_Title = 0x00000004;
		const long UOP_FLAG_Stop = 0x00000008;
		const long UOP_FLAG_ReturnFromSubMenu = 0x00000010;
		const long UOP_FLAG_Play_Chapter_Or_AtTime = 0x00000020;
		const long UOP_FLAG_PlayPrev_Or_Replay_Chapter = 0x00000040;
		const long UOP_FLAG_PlayNext_Chapter = 0x00000080;
		const long UOP_FLAG_Play_Forwards = 0x00000100;
		const long UOP_FLAG_Play_Backwards = 0x00000200;
		const long UOP_FLAG_ShowMenu_Title = 0x00000400;
		const long UOP_FLAG_ShowMenu_Root = 0x00000800;
		const long UOP_FLAG_ShowMenu_SubPic = 0x00001000;
		const long UOP_FLAG_ShowMenu_Audio = 0x00002000;
		const long UOP_FLAG_ShowMenu_Angle = 0x00004000;
		const long UOP_FLAG_ShowMenu_Chapter = 0x00008000;
		const long UOP_FLAG_Resume = 0x00010000;
		const long UOP_FLAG_Select_Or_Activate_Button = 0x00020000;
		const long UOP_FLAG_Still_Off = 0x00040000;
		const long UOP_FLAG_Pause_On = 0x00080000;
		const long UOP_FLAG_Select_Audio_Stream = 0x00100000;
		const long UOP_FLAG_Select_SubPic_Stream = 0x00200000;
		const long UOP_FLAG_Select_Angle = 0x00400000;
		const long UOP_FLAG_Select_Karaoke_Audio_Presentation_Mode = 0x00800000;
		const long UOP_FLAG_Select_Video_Mode_Preference = 0x01000000;

        /// <summary>
        /// Dispose the form and all resources
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // The DirectShow objects are released before the designer components so the video
            // window is detached while the form still exists.
            if (disposing)
            {
                this.CloseInterfaces();
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(MainForm));
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.statusBarPanel9 = new System.Windows.Forms.StatusBarPanel();
            this.btnstop = new System.Windows.Forms.Button();
            this.statusBarPanel7 = new System.Windows.Forms.StatusBarPanel();
            this.btnnextChap = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.btnExit = new System.Windows.Forms.Button();
            this.btnfolder = new System.Windows.Forms.Button();
            this.btnRegisters = new System.Windows.Forms.Button();
            this.ChapterSelector = new System.Windows.Forms.NumericUpDown();
            this.btnRootMenu = new System.Windows.Forms.Button();
            this.btnDiskMenu = new System.Windows.Forms.Button();
            this.btnpause = new System.Windows.Forms.Button();
            this.btnplay = new System.Windows.Forms.Button();
            this.btnprevChap = new System.Windows.Forms.Button();
            this.statusBarPanel8 = new System.Windows.Forms.StatusBarPanel();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.statusBarPanel3 = new System.Windows.Forms.StatusBarPanel();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.statusBarPanel5 = new System.Windows.Forms.StatusBarPanel();
            this.statusBarPanel6 = new System.Windows.Forms.StatusBarPanel();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.statusBarPanel4 = new System.Windows.Forms.StatusBarPanel();
            this.statusBarPanel2 = new System.Windows.Forms.StatusBarPanel();
            this.statusBarPanel1 = new System.Windows.Forms.StatusBarPanel();
            this.LogoPanel = new System.Windows.Forms.Panel();
            this.statusBarPanel10 = new System.Windows.Forms.StatusBarPanel();
            this.statusBar1 = new System.Windows.Forms.StatusBar();
            ((System.ComponentModel.ISupportInitialize)(this.statusBarPanel9)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.statusBarPanel7)).BeginInit();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ChapterSelector)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.statusBarPanel8)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.statusBarPanel3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.statusBarPanel5)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.statusBarPanel6)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.statusBarPanel4)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.statusBarPanel2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.statusBarPanel1)).BeginInit();
            this.LogoPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.statusBarPanel10)).BeginInit();
            this.SuspendLayout();
            // 
            // imageList1
            // 
            this.imageList1.ImageSize = new System.Drawing.Size(20, 20);
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Magenta;
            // 
            // statusBarPanel9
            // 
            this.statusBarPanel9.Alignment = System.Windows.Forms.HorizontalAlignment.Center;
            this.statusBarPanel9.ToolTipText = "Current Domain";
            this.statusBarPanel9.Width = 70;
            // 
            // btnstop
            // 
            this.btnstop.Enabled = false;
            this.btnstop.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnstop.ImageIndex = 11;
            this.btnstop.ImageList = this.imageList1;
            this.btnstop.Location = new System.Drawing.Point(80, 2);
            this.btnstop.Name = "btnstop";
            this.btnstop.Size = new System.Drawing.Size(23, 23);
            this.btnstop.TabIndex = 2;
            this.btnstop.TabStop = false;
            this.toolTip1.SetToolTip(this.btnstop, "Stop");
            this.btnstop.Click += new System.EventHandler(this.btnstop_Click);
            // 
            // statusBarPanel7
            // 
            this.statusBarPanel7.Alignment = System.Windows.Forms.HorizontalAlignment.Center;
            this.statusBarPanel7.ToolTipText = "Resolution";
            this.statusBarPanel7.Width = 70;
            // 
            // btnnextChap
            // 
            this.btnnextChap.Enabled = false;
            this.btnnextChap.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnnextChap.ImageIndex = 5;
            this.btnnextChap.ImageList = this.imageList1;
            this.btnnextChap.Location = new System.Drawing.Point(104, 2);
            this.btnnextChap.Name = "btnnextChap";
            this.btnnextChap.Size = new System.Drawing.Size(23, 23);
            this.btnnextChap.TabIndex = 3;
            this.btnnextChap.TabStop = false;
            this.toolTip1.SetToolTip(this.btnnextChap, "Next Chapter");
            this.btnnextChap.Click += new System.EventHandler(this.btnnextChap_Click);
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.SystemColors.Menu;
            this.panel1.Controls.Add(this.panel2);
            this.panel1.Controls.Add(this.btnRegisters);
            this.panel1.Controls.Add(this.ChapterSelector);
            this.panel1.Controls.Add(this.btnRootMenu);
            this.panel1.Controls.Add(this.btnDiskMenu);
            this.panel1.Controls.Add(this.btnpause);
            this.panel1.Controls.Add(this.btnnextChap);
            this.panel1.Controls.Add(this.btnstop);
            this.panel1.Controls.Add(this.btnplay);
            this.panel1.Controls.Add(this.btnprevChap);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 325);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(577, 27);
            this.panel1.TabIndex = 1;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.btnExit);
            this.panel2.Controls.Add(this.btnfolder);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Right;
            this.panel2.Location = new System.Drawing.Point(516, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(61, 27);
            this.panel2.TabIndex = 10;
            // 
            // btnExit
            // 
            this.btnExit.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnExit.ImageIndex = 14;
            this.btnExit.ImageList = this.imageList1;
            this.btnExit.Location = new System.Drawing.Point(36, 2);
            this.btnExit.Name = "btnExit";
            this.btnExit.Size = new System.Drawing.Size(23, 23);
            this.btnExit.TabIndex = 9;
            this.btnExit.TabStop = false;
            this.toolTip1.SetToolTip(this.btnExit, "Exit");
            this.btnExit.Click += new System.EventHandler(this.btnExit_Click);
            // 
            // btnfolder
            // 
            this.btnfolder.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnfolder.ImageIndex = 4;
            this.btnfolder.ImageList = this.imageList1;
            this.btnfolder.Location = new System.Drawing.Point(4, 2);
            this.btnfolder.Name = "btnfolder";
            this.btnfolder.Size = new System.Drawing.Size(23, 23);
            this.btnfolder.TabIndex = 8;
            this.btnfolder.TabStop = false;
            this.toolTip1.SetToolTip(this.btnfolder, "Browse for DVD");
            this.btnfolder.Click += new System.EventHandler(this.btnfolder_Click);
            // 
            // btnRegisters
            // 
            this.btnRegisters.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnRegisters.ImageIndex = 13;
            this.btnRegisters.ImageList = this.imageList1;
            this.btnRegisters.Location = new System.Drawing.Point(195, 2);
            this.btnRegisters.Name = "btnRegisters";
            this.btnRegisters.Size = new System.Drawing.Size(23, 23);
            this.btnRegisters.TabIndex = 9;
            this.btnRegisters.TabStop = false;
            this.toolTip1.SetToolTip(this.btnRegisters, "Registers");
            this.btnRegisters.Click += new System.EventHandler(this.btnRegisters_Click);
            // 
            // ChapterSelector
            // 
            this.ChapterSelector.Cursor = System.Windows.Forms.Cursors.Hand;
            this.ChapterSelector.Location = new System.Drawing.Point(230, 2);
            this.ChapterSelector.Minimum = new System.Decimal(new int[] {
            1,
            0,
            0,
            0});
            this.ChapterSelector.Name = "ChapterSelector";
            this.ChapterSelector.Size = new System.Drawing.Size(40, 20);
            this.ChapterSelector.TabIndex = 8;
            this.ChapterSelector.TabStop = false;
            this.ChapterSelector.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.toolTip1.SetToolTip(this.ChapterSelector, "Chapter Selector");
            this.ChapterSelector.Value = new System.Decimal(new int[] {
            1,
            0,
            0,
            0});
            this.ChapterSelector.Visible = false;
            this.ChapterSelector.ValueChanged += new System.EventHandler(this.ChapterSelector_ValueChanged);
            // 
            // btnRootMenu
            // 
            this.btnRootMenu.Enabled = false;
            this.btnRootMenu.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnRootMenu.ImageIndex = 10;
            this.btnRootMenu.ImageList = this.imageList1;
            this.btnRootMenu.Location = new System.Drawing.Point(160, 2);
            this.btnRootMenu.Name = "btnRootMenu";
            this.btnRootMenu.Size = new System.Drawing.Size(23, 23);
            this.btnRootMenu.TabIndex = 6;
            this.btnRootMenu.TabStop = false;
            this.toolTip1.SetToolTip(this.btnRootMenu, "Root Menu");
            this.btnRootMenu.Click += new System.EventHandler(this.btnRootMenu_Click);
            // 
            // btnDiskMenu
            // 
            this.btnDiskMenu.Enabled = false;
            this.btnDiskMenu.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnDiskMenu.ImageIndex = 2;
            this.btnDiskMenu.ImageList = this.imageList1;
            this.btnDiskMenu.Location = new System.Drawing.Point(136, 2);
            this.btnDiskMenu.Name = "btnDiskMenu";
            this.btnDiskMenu.Size = new System.Drawing.Size(23, 23);
            this.btnDiskMenu.TabIndex = 5;
            this.btnDiskMenu.TabStop = false;
            this.toolTip1.SetToolTip(this.btnDiskMenu, "Disc Menu");
            this.btnDiskMenu.Click += new System.EventHandler(this.btnDiskMenu_Click);
            // 
            // btnpause
            // 
            this.btnpause.Enabled = false;
            this.btnpause.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnpause.ImageIndex = 6;
            this.btnpause.ImageList = this.imageList1;
            this.btnpause.Location = new System.Drawing.Point(32, 2);
            this.btnpause.Name = "btnpause";
            this.btnpause.Size = new System.Drawing.Size(23, 23);
            this.btnpause.TabIndex = 4;
            this.btnpause.TabStop = false;
            this.toolTip1.SetToolTip(this.btnpause, "Pause");
            this.btnpause.Click += new System.EventHandler(this.btnpause_Click);
            // 
            // btnplay
            // 
            this.btnplay.Enabled = false;
            this.btnplay.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnplay.ImageIndex = 7;
            this.btnplay.ImageList = this.imageList1;
            this.btnplay.Location = new System.Drawing.Point(56, 2);
            this.btnplay.Name = "btnplay";
            this.btnplay.Size = new System.Drawing.Size(23, 23);
            this.btnplay.TabIndex = 1;
            this.toolTip1.SetToolTip(this.btnplay, "Play");
            this.btnplay.Click += new System.EventHandler(this.btnplay_Click);
            // 
            // btnprevChap
            // 
            this.btnprevChap.Enabled = false;
            this.btnprevChap.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnprevChap.ImageIndex = 9;
            this.btnprevChap.ImageList = this.imageList1;
            this.btnprevChap.Location = new System.Drawing.Point(8, 2);
            this.btnprevChap.Name = "btnprevChap";
            this.btnprevChap.Size = new System.Drawing.Size(23, 23);
            this.btnprevChap.TabIndex = 0;
            this.btnprevChap.TabStop = false;
            this.toolTip1.SetToolTip(this.btnprevChap, "Previous Chapter");
            this.btnprevChap.Click += new System.EventHandler(this.btnprevChap_Click);
            // 
            // statusBarPanel8
            // 
            this.statusBarPanel8.Alignment = System.Windows.Forms.HorizontalAlignment.Center;
            this.statusBarPanel8.ToolTipText = "Video Compression";
            this.statusBarPanel8.Width = 70;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(0, 0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(577, 325);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // statusBarPanel3
            // 
            this.statusBarPanel3.ToolTipText = "Elapsed time";
            this.statusBarPanel3.Width = 65;
            // 
            // timer1
            // 
            this.timer1.Interval = 250;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // statusBarPanel5
            // 
            this.statusBarPanel5.Alignment = System.Windows.Forms.HorizontalAlignment.Center;
            this.statusBarPanel5.ToolTipText = "Chapter";
            this.statusBarPanel5.Width = 30;
            // 
            // statusBarPanel6
            // 
            this.statusBarPanel6.Alignment = System.Windows.Forms.HorizontalAlignment.Center;
            this.statusBarPanel6.ToolTipText = "Status";
            this.statusBarPanel6.Width = 70;
            // 
            // toolTip1
            // 
            this.toolTip1.ShowAlways = true;
            // 
            // statusBarPanel4
            // 
            this.statusBarPanel4.Alignment = System.Windows.Forms.HorizontalAlignment.Center;
            this.statusBarPanel4.ToolTipText = "Frame Rate";
            this.statusBarPanel4.Width = 70;
            // 
            // statusBarPanel2
            // 
            this.statusBarPanel2.Alignment = System.Windows.Forms.HorizontalAlignment.Center;
            this.statusBarPanel2.ToolTipText = "Total Playing Time";
            this.statusBarPanel2.Width = 65;
            // 
            // statusBarPanel1
            // 
            this.statusBarPanel1.Alignment = System.Windows.Forms.HorizontalAlignment.Center;
            this.statusBarPanel1.ToolTipText = "Title number";
            this.statusBarPanel1.Width = 30;
            // 
            // LogoPanel
            // 
            this.LogoPanel.Controls.Add(this.pictureBox1);
            this.LogoPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.LogoPanel.Location = new System.Drawing.Point(0, 0);
            this.LogoPanel.Name = "LogoPanel";
            this.LogoPanel.Size = new System.Drawing.Size(577, 325);
            this.LogoPanel.TabIndex = 2;
            // 
            // statusBarPanel10
            // 
            this.statusBarPanel10.Alignment = System.Windows.Forms.HorizontalAlignment.Center;
            this.statusBarPanel10.ToolTipText = "Aspect Ratio";
            this.statusBarPanel10.Width = 70;
            // 
            // statusBar1
            // 
            // system colours as a native status bar has, not the form's black
            this.statusBar1.BackColor = System.Drawing.SystemColors.Control;
            this.statusBar1.Location = new System.Drawing.Point(0, 352);
            this.statusBar1.Name = "statusBar1";
            this.statusBar1.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
            this.statusBarPanel1,
            this.statusBarPanel5,
            this.statusBarPanel3,
            this.statusBarPanel2,
            this.statusBarPanel6,
            this.statusBarPanel9,
            this.statusBarPanel7,
            this.statusBarPanel10,
            this.statusBarPanel4,
            this.statusBarPanel8});
            this.statusBar1.ShowPanels = true;
            this.statusBar1.Size = new System.Drawing.Size(577, 22);
            this.statusBar1.TabIndex = 0;
            this.statusBar1.Text = "statusBar1";
            // 
            // MainForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.BackColor = System.Drawing.Color.Black;
            this.ClientSize = new System.Drawing.Size(577, 374);
            this.Controls.Add(this.LogoPanel);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.statusBar1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Jordan\'s DVD Player for .NET";
            this.Resize += new System.EventHandler(this.MainForm_Resize);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.MainForm_MouseDown);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.MainForm_Closing);
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.Activated += new System.EventHandler(this.MainForm_Activated);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.MainForm_MouseMove);
            ((System.ComponentModel.ISupportInitialize)(this.statusBarPanel9)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.statusBarPanel7)).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.ChapterSelector)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.statusBarPanel8)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.statusBarPanel3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.statusBarPanel5)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.statusBarPanel6)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.statusBarPanel4)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.statusBarPanel2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.statusBarPanel1)).EndInit();
            this.LogoPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.statusBarPanel10)).EndInit();
            this.ResumeLayout(false);

        }
		#endregion

        /// <summary>
        /// Entry point - handle arguments and create a form
        /// </summary>
        /// <param name="args"></param>
		[STAThread]
		static void Main(string[] args) {
			// The program uses the argument only when exactly one is given; otherwise it starts
			// with an empty path and waits for the folder button.
			string cmdLine="";
			if(args.Length==1)
				cmdLine=args[0].Trim();
		
			Application.Run(new MainForm(cmdLine)); 
		}

		#region Form Events

        #region Construction
        /// <summary>
        /// An argument of one character or less leaves dvdPath null, so MainForm_Activated then
        /// skips automatic playback.
        /// </summary>
        public MainForm(string args) {
			InitializeComponent();
            Application.EnableVisualStyles();

            workingDir = Environment.CurrentDirectory;
            // helperReady is true only when the helper's init call returns a positive value.
            helperReady = IniFile.InitNetHelper(workingDir) > 0;

            // save the app info
			IniFile.SetIniString("Version",Application.ProductVersion);
			// Records the raw command argument through the ini helper, even when it is empty.
			IniFile.SetIniString("CmdArg",args);

			// we want to open up automatically
			if (args.Length > 1)
				this.dvdPath = args.ToUpper();
		}
        

        bool helperReady=false;
		DvdCmdHolder cmdContext = new DvdCmdHolder();		// context of the last issued command
		RegistersForm logForm = new RegistersForm();	// dvd log form

		/// <summary>
		/// Filled from the navigator on each timer tick and after every DVD event, then shown by
		/// the registers window; 16 general and 24 system parameter registers.
		/// </summary>
		public static short[] gprmRegisters = new short[16];
		public static short[] sprmRegisters = new short[24];
		#endregion


		private void MainForm_Resize(object sender, EventArgs e) {
			this.ResizeVideoWindow();
		}
        private void MainForm_Activated(object sender, EventArgs e)
        {
            // happens after loaded
            if (this.activated)
                return;
            // Everything below runs once, on the first activation, after the form is visible.
            this.activated = true;
            this.Text = string.Format("Jordan's DVD Payer.NET v{0}", Application.ProductVersion);
            // check for directX 8++
            if (!DirectX.IsInstalled()) {
                // Without the DVD graph components playback cannot work, so the form closes at
                // once.
                MessageBox.Show(this, "DirectX 8.1 or later NOT installed!", "DVDPlayerNET Fatal Error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                this.Close();
                return;
            }

            // Called with a null EventArgs; ResizeVideoWindow does nothing until a video window
            // exists.
            this.MainForm_Resize(sender, null);
            
            // Restores the registers window if it was open when the program last exited through
            // btnExit.
            if (IniFile.GetIniBool("RegWinVisible") != 0)
                this.btnRegisters_Click(null, null);

            string cmdArg = this.dvdPath;
            if (cmdArg == null)
                return;
            if (cmdArg.Length == 0)
                return;
            // FindLast returns index plus one, so any positive value means the path contains
            // VIDEO_TS.IFO. For example, D:\VIDEO_TS\VIDEO_TS.IFO gives 12+1 = 13 and starts
            // playback.
            if (FindLast("VIDEO_TS.IFO", this.dvdPath) > 0) {
                IniFile.SetIniPath("LastDVD", this.dvdPath);
                this.btnplay_Click(null, null);
            }
        }

        private void MainForm_Closing(object sender, CancelEventArgs e)
        {
			// Only a running or paused graph is stopped here; CloseInterfaces then releases
			// everything whatever the state.
			if(this.mediaControl!=null) {
				if( (this.playState==PlayState.Playing)||(this.playState==PlayState.Paused))
				this.mediaControl.Stop();
			}
			this.CloseInterfaces();
		}
		#endregion

		#region Main Toolbar Button Code
		private void btnfolder_Click(object sender, EventArgs e)
		{

			var d = new OpenFileDialog();
			d.Title = "Open Media File...";
			// The last path saved by SetIniPath("LastDVD") becomes the dialog's start folder and
			// is shown in its title.
			string sDir = GetIniString("LastDVD");
			d.InitialDirectory = sDir;
			d.Title = "Open Media File...(" + sDir + ")";
			d.FileName = "VIDEO_TS.IFO";
			d.Filter = DVD_FILTER; 
			if (d.ShowDialog() != DialogResult.OK)
				return;

			// Any open graph is torn down before the new path is taken, so the next Play with
			// NoGraph builds a fresh one.
			this.CloseMedia_Click(null, null);
			sDir = d.FileName;
			IniFile.SetIniPath("LastDVD", sDir);
			dvdPath = d.FileName.ToUpper();

			// A file chosen through the filter is normally VIDEO_TS.IFO; a different name typed
			// into the dialog is stored but not played.
			if (FindLast("VIDEO_TS.IFO", this.dvdPath) > 0) {
				this.btnplay_Click(null, null);
			}
		}

	
		private void CloseMedia_Click(object sender, EventArgs e)
        {
			this.CloseInterfaces();
			this.UpdateButtons();
			this.UpdateStatusBar();
		}
		private void Close_Click (object sender, System.EventArgs e)
		{
			this.Close();
		}
		private void btnplay_Click(object sender, EventArgs e)
        {
			// With no graph Play builds one. In other states Play resumes the existing graph and,
			// while in a still, ends that still.
			if(playState == PlayState.NoGraph) {
				// a failed start leaves the player as it was, ready for another try
				if(!PlayDvd())
					return;
			} else {
				// A state other than NoGraph with no media control interface is left alone.
				if(mediaControl == null) {
					return;
				}
				if(playState == PlayState.Playing)
					return;

				logForm.AddLog("'Play' clicked");
				// Run is also how playback resumes from Paused or Stopped; playState changes only
				// when it succeeds.
				int hr = mediaControl.Run();
				if (hr>=0)
                    playState = PlayState.Playing;
				// A still image keeps holding after Run, so Play also ends the still; StillOff is
				// sent only when the control interface is present.
				if(menuMode==MenuMode.Still) {
                    if (dvdControl != null)
                        hr = dvdControl.StillOff();
				}
			}
			UpdateButtons();
			UpdateStatusBar();
			this.btnRegisters.Enabled = true;
			// The folder button stays disabled until EC_DVD_PLAYBACK_STOPPED or a Stopped state
			// enables it again.
			this.btnfolder.Enabled = false;

			if(this.LogoPanel.Visible == true) {
				this.LogoPanel.Hide();
				ResizeVideoWindow();
			}
		}
		private void btnpause_Click(object sender, EventArgs e)
		{
			if(mediaControl == null || playState != PlayState.Playing)
				return;

			logForm.AddLog("'Pause' clicked");
			int hr = mediaControl.Pause();
			if(hr>=0) {
                playState = PlayState.Paused;
				UpdateButtons();
				UpdateStatusBar();
			}
		}
		private void btnstop_Click(object sender, EventArgs e)
		{
			// The && binds tighter than ||, so this returns when there is no media control or the
			// state is neither Playing nor Paused.
			if(mediaControl == null || playState != PlayState.Playing && playState != PlayState.Paused)
				return;
		
			logForm.AddLog("'Stop' clicked");
			int hr = mediaControl.Stop();
			if(hr>=0) {
                playState = PlayState.Stopped;
				UpdateButtons();
				UpdateStatusBar();

                // we need to clean up a bit
                if (LogoPanel.Visible==false)            
                {
                    // The stopped video window is shrunk to one pixel and the logo panel is
                    // brought back over the video area; btnplay_Click hides it and resizes the
                    // window again.
                    videoWindow.SetWindowPosition(0, 0, 1, 1);
                    this.LogoPanel.BringToFront();
                    this.LogoPanel.Show();
                }
			}
		}

		private void FrameStep_Click(object sender, EventArgs e)
		{
			if(frameStep == null || mediaControl == null)
				return;

			logForm.AddLog("'FrameStep' clicked");
			// Frame stepping happens from a paused graph, so a running graph is paused first.
			if(playState!=PlayState.Paused)
				mediaControl.Pause();
            playState = PlayState.Paused;

			// Advances exactly one frame; the null argument passes no object to the step call.
			frameStep.Step(1, null);

			UpdateButtons();
			UpdateStatusBar();
		}

		private void btnnextChap_Click(object sender, System.EventArgs e)
		{
            if (playState != PlayState.Playing || dvdControl == null)
                    return;
            logForm.AddLog("'Next Chapter' clicked");
            // DVD_CMD_FLAG_SendEvents asks the navigator to post EC_DVD_CMD_START and
            // EC_DVD_CMD_END for this command, and cmdContext receives its command object.
            int hr = dvdControl.PlayNextChapter(DvdCmdFlags.DVD_CMD_FLAG_SendEvents, cmdContext);
            if(hr<0) 
                return;
            // With a command object held, pendingCmd lets OnCmdComplete match its EC_DVD_CMD_END
            // and release the object.
            if(cmdContext.Cmd != null)
                pendingCmd = true;
            UpdateButtons();
		}
		
		private void btnprevChap_Click(object sender, EventArgs e)
        {
            if (playState != PlayState.Playing || dvdControl == null)
                return;
            logForm.AddLog("'Previous Chapter' clicked");
            int hr = dvdControl.PlayPrevChapter(DvdCmdFlags.DVD_CMD_FLAG_SendEvents, cmdContext);
            if(hr<0) 
                return;
				
            if(cmdContext.Cmd != null)
                pendingCmd = true;
            UpdateButtons();
		}

		private void FullScreen_Click(object sender, System.EventArgs e)
        {
            this.ToggleFullScreen();
		}
		private void btnRootMenu_Click(object sender, System.EventArgs e)
        {
			if(playState != PlayState.Playing || dvdControl == null)
				return;
			logForm.AddLog("'Root Menu' clicked");
            // Flush discards queued data so the menu appears at once, and Block makes the call
            // wait until the command is under way. No command object is asked for, so nothing is
            // tracked in cmdContext.
            dvdControl.ShowMenu(DvdMenuId.DVD_MENU_Root, DvdCmdFlags.DVD_CMD_FLAG_Flush | DvdCmdFlags.DVD_CMD_FLAG_Block, null);
		}
		private void btnDiskMenu_Click(object sender, System.EventArgs e)
        {
			if(playState != PlayState.Playing || this.dvdControl == null)
				return;
			logForm.AddLog("'Disc Menu' clicked");
            dvdControl.ShowMenu(DvdMenuId.DVD_MENU_Title, DvdCmdFlags.DVD_CMD_FLAG_Flush | DvdCmdFlags.DVD_CMD_FLAG_Block, null);
		}
		#endregion

		#region DVD Playback Code

		private bool PlayDvd() {	
			this.logForm.ClearLog();	// clear dvd log
			this.logForm.AddLog("DVD Log for "+dvdPath);
			// Marks a start in progress; it is cleared on success, or by CloseInterfaces when the
			// start fails.
			pendingCmd = true;
			this.UpdateButtons();

			// Each step below runs only when the previous HRESULT succeeded, and the first failure
			// becomes an exception handled by the catch block.
			try {
				// clean up
				CloseInterfaces();

				// load dvd interfaces
				if(!GetInterfaces()) {
					return false;
				}

				// ask for time code events
				int hr = dvdControl.SetOption(DvdOptionFlag.AM_DVD_HMSF_TimeCodeEvents, true );
				if (hr >= 0)
					hr = dvdControl.SetOption(DvdOptionFlag.AM_DVD_ResetOnStop,true ); // reset the navigator on stop

				if (hr >= 0)
					hr = mediaEvent.SetNotifyWindow( this.Handle, WM_FG_DVDEVENT, IntPtr.Zero );
				if (hr >= 0)
                    hr = videoWindow.put_Owner(this.Handle);
				if (hr >= 0)
					hr = videoWindow.put_WindowStyle(WS_CHILD | WS_CLIPCHILDREN | WS_CLIPSIBLINGS);
				// Up to here the form owns the video window as a WS_CHILD, so the video appears
				// inside the form, not as a separate top-level window.
				if (hr < 0)
					Marshal.ThrowExceptionForHR(hr);

				// Complete window initialization
				ResizeVideoWindow();

				// Run the graph to initialize window sizes
				hr = mediaControl.Run();
				// The message drain forwards mouse and keyboard messages from the video window to
				// the form, which is how MainForm_MouseMove and MainForm_MouseDown see clicks on
				// menu buttons.
				if (hr>=0)
					hr=videoWindow.put_MessageDrain(this.Handle);

				if (hr >= 0)	// set forward playback
                    hr = dvdControl.PlayForwards(1.0, DvdCmdFlags.DVD_CMD_FLAG_None, null );

                if (hr < 0)
					Marshal.ThrowExceptionForHR(hr);

				
				// playState is set to Playing only after every step has succeeded.
				playState = PlayState.Playing;
				pendingCmd=false;
				return true;
			}
			catch(Exception ex) {
				MessageBox.Show( this,"Could not start DVD\r\n" + ex.Message, "DVDPlayer.NET", MessageBoxButtons.OK, MessageBoxIcon.Stop);
				CloseInterfaces();
				return false;
			}
		}
        
		void ResizeVideoWindow() {
			if(videoWindow==null)
				return;

			Rectangle c = this.ClientRectangle;
			// The video covers the client area down to the top of the toolbar panel. With a
			// 577x374 client and panel1.Top at 325, the height is 374-(374-325) = 325, leaving
			// toolbar and status bar uncovered.
			videoWindow.SetWindowPosition(0,0,c.Right,c.Bottom-(c.Bottom-this.panel1.Top));
		}


		private bool GetInterfaces()
		{
			Type comType = null;
			object o = null;
			AMDvdRenderStatus renderStatus = default(AMDvdRenderStatus);
		
            try
            {
                // Create the DVD graph builder
                comType = Type.GetTypeFromCLSID(Clsid.DvdGraphBuilder);
                // A null type means the DVD graph builder class is not registered on this machine.
                if (comType == null) {
                    throw new NotSupportedException("DirectX (8.1 or higher) not installed?");
                }
                // o holds each fetched COM object until it is cast into its field and cleared. If
                // a step throws before that, the finally block releases it.
                o = Activator.CreateInstance(comType);
				dvdGraph=(IDvdGraphBuilder)o;
				o = null;

				// Find and render the DVD Video drive
				int hr =  this.dvdGraph.RenderDvdVideoVolume(this.dvdPath, default(AMDvdGraphFlags), ref renderStatus );
				// A failed render, such as a path that is not a DVD-Video volume, raises here and
				// ends in the catch block below.
				if (hr < 0)
				{
					Marshal.ThrowExceptionForHR(hr);
				}

				// DVD info interface
				System.Guid guid = typeof(IDvdInfo2).GUID;
				hr = dvdGraph.GetDvdInterface(ref guid, ref o);
				if (hr < 0)
				{
					Marshal.ThrowExceptionForHR(hr);
				}
				dvdInfo = (IDvdInfo2)o;
				o = null;

				// DVD control interface
				guid = typeof(IDvdControl2).GUID;
				hr = dvdGraph.GetDvdInterface(ref guid, ref o);
				if (hr < 0)
				{
					Marshal.ThrowExceptionForHR(hr);
				}
				dvdControl=(IDvdControl2)o;
				o=null;

				hr = dvdGraph.GetFiltergraph(ref graphBuilder);
				if (hr < 0)
				{
					Marshal.ThrowExceptionForHR(hr);
				}
				// Both are casts of the same graph object, so they share one runtime wrapper with
				// graphBuilder.
				mediaControl = (IMediaControl)graphBuilder;
				mediaEvent = (IMediaEventEx)graphBuilder;

				// video window interface
				guid = typeof(IVideoWindow).GUID;
				hr = dvdGraph.GetDvdInterface(ref guid, ref o);
				if (hr < 0)
				{
					Marshal.ThrowExceptionForHR(hr);
				}
				this.videoWindow = (IVideoWindow) o;
				o = null;

				// frame stepping is optional
				GetFrameStepInterface();
				
				return true;
        }
			catch(Exception ex)
			{
				MessageBox.Show(this,"Could not get interfaces\r\n" + ex.Message, "DVDPlayer.NET", MessageBoxButtons.OK, MessageBoxIcon.Stop);
				CloseInterfaces();
				return false;
			}
			finally
			{
				// Release temp objects
				if (o!=null)
					Marshal.ReleaseComObject (o);
				o=null;
			}
		}

		private bool GetFrameStepInterface()
		{
			// Null when the graph does not implement frame stepping; FrameStep_Click then does
			// nothing.
			frameStep = this.graphBuilder as IVideoFrameStep;

			if(frameStep == null)
				return false;
			// CanStep returns 0 only when a one-frame step is possible; any other result,
			// including other success codes, drops the interface.
			int hr = frameStep.CanStep(0, null);
			if(hr != 0) {
				frameStep = null;
				return false;
			}

			return true;
		}

		/// <summary>
		/// Tears down in this order: stop the graph, detach event notification, detach the video
		/// window from this form, then release the COM objects. Any exception is swallowed, and
		/// playState always ends as PlayState.NoGraph, so the next Play rebuilds the graph.
		/// </summary>
		private void CloseInterfaces()
        {
			try
			{
                if (dvdControl != null)
                {
					// Set again before stopping so this stop also resets the navigator.
					dvdControl.SetOption(DvdOptionFlag.AM_DVD_ResetOnStop, true );
                }

                if (mediaControl != null)
                {
                    // mediaControl and mediaEvent are only cleared, not released, because they
                    // share the wrapper that is released through graphBuilder below.
                    mediaControl.Stop();
                    mediaControl = null;
                }
                playState = PlayState.Stopped;

                if (mediaEvent != null)
                {
					// Detaching the notify window stops further WM_FG_DVDEVENT messages from
					// reaching this form.
					mediaEvent.SetNotifyWindow (IntPtr.Zero, WM_FG_DVDEVENT, IntPtr.Zero);
                    mediaEvent = null;
				}
				if (videoWindow != null)
                {
                    // The video window is hidden and freed from the form as owner and message
                    // drain before release, so it does not stay painted on or tied to the form.
                    videoWindow.put_Visible(0);
					videoWindow.put_MessageDrain(IntPtr.Zero);
					videoWindow.put_Owner(IntPtr.Zero);
                    Marshal.ReleaseComObject(videoWindow);
                    videoWindow = null;
                }
                frameStep = null;


                // A command object still waiting for its completion is released here, because
                // OnCmdComplete will never see it now.
                if (cmdContext.Cmd!=null)				// context after executing a menu command
					Marshal.ReleaseComObject(cmdContext.Cmd);
				cmdContext.Cmd=null;
				pendingCmd=false;

                // The graph and navigator interfaces are released after the objects that depend on
                // them have been detached.
                if (graphBuilder != null)
                    Marshal.ReleaseComObject(graphBuilder);// the filter graph
                graphBuilder = null;
                if (dvdControl != null)
                    Marshal.ReleaseComObject(dvdControl);
                dvdControl = null;
                if (dvdInfo != null)
                    Marshal.ReleaseComObject(dvdInfo);
                dvdInfo = null;
                if (dvdGraph != null)
                    Marshal.ReleaseComObject(dvdGraph);
                dvdGraph = null;
                playState = PlayState.NoGraph;
			}
			catch (Exception)	{}
		}


		private void ToggleFullScreen()
		{
			if(videoWindow == null)
				return;

			int mode = 0;

			// The renderer reports the mode as an automation boolean: 0 for windowed, -1 for full
			// screen.
			int hr = videoWindow.get_FullScreenMode(ref mode);
			if(mode == 0) { 

				// Windowed now, so switch to full screen; fullScreen changes only if the renderer
				// accepts.
				mode = -1;
				hr = videoWindow.put_FullScreenMode(mode);
				if(hr >= 0)
					fullScreen = true;
			} else  { 

				mode = 0;
				hr = videoWindow.put_FullScreenMode(mode);
				if(hr >= 0)
					fullScreen = false;

				// Making the form top-most for a moment and repainting brings it back in front
				// after leaving full screen.
				TopMost=true;
				this.Refresh();
				TopMost=false;
				
			}

		}

		protected override void WndProc(ref Message m)
		{
			// This message is consumed here and never reaches the default handler.
			if(m.Msg == WM_FG_DVDEVENT) {
				// A message already queued when CloseInterfaces ran can still arrive, and the null
				// check skips it.
				if(mediaEvent != null)
					OnDvdEvent();
				return;
			}

			base.WndProc(ref m);
		}


		void OnDvdEvent()
		{
			int hr = 0;
			EventCode lEventCode = default(EventCode);
			int lParam1 = 0, lParam2 = 0;
			
			// Drains every queued event in one go; a zero timeout makes GetEvent return a failure
			// at once when the queue is empty, which ends the loop.
			do {

				hr = mediaEvent.GetEvent(ref lEventCode, ref lParam1, ref lParam2, 0);
				if(hr <0)
					return;

				switch(lEventCode) {

					case EventCode.EC_DVD_CURRENT_HMSF_TIME:		// current playback time
						#region EC_DVD_CURRENT_HMSF_TIME
						{
						// lParam1 packs the time code into four bytes, low byte first on a
						// little-endian machine. For example, 0x0C1E0201 gives bytes 01, 02, 1E,
						// 0C and shows as 01:02:30:12.
						byte[] v = BitConverter.GetBytes( lParam1 );
						currentTime.Hours = v[0];
						currentTime.Minutes = v[1];
						currentTime.Seconds = v[2];
						currentTime.Frames = v[3];
						// The elapsed time is shown only while a title plays; in menus the panel
						// is blanked.
						if (currentDomain == DvdDomain.AM_DVD_TITLE_DOMAIN)
						{
							// There are four bytes, 
							// one each for hours, minutes, seconds and frames. 
							statusBarPanel3.Text = string.Format("{0:00}:{1:00}:{2:00}:{3:00}",
								currentTime.Hours, currentTime.Minutes,currentTime.Seconds,currentTime.Frames );
						}
						else
						{statusBarPanel3.Text = null;}
						}
						#endregion
						break;
					case EventCode.EC_DVD_CHAPTER_START:		// Current chapter change.
						#region  case EC_DVD_CHAPTER_START
						currentChapter = lParam1;
						UpdateStatusBar();

						// Setting Value raises ValueChanged, and without the flag that would send
						// the same chapter back to the navigator.
						ignoreChapterChange=true;	// dont set again
						ChapterSelector.Value = currentChapter;
						ignoreChapterChange=false;
						logForm.AddLog("Navigated to Chapter " + currentChapter.ToString());
						#endregion
						break;
					case EventCode.EC_DVD_TITLE_CHANGE:			// Current title change.
						{
						currentTitle = lParam1;
						int timeCodeFlags = 0;
						// The total duration of the new title is fetched once here and shown by
						// UpdateStatusBar.
						dvdInfo.GetTotalTitleTime(ref totalTime, ref timeCodeFlags);
						this.UpdateStatusBar();
						logForm.AddLog("Navigated to Title " + currentTitle.ToString());
						}
						break;
					case EventCode.EC_DVD_DOMAIN_CHANGE:			// change in the DVD domain. 
						#region  case EC_DVD_DOMAIN_CHANGE
						{
						// Domains not listed below leave the label empty.
						string domain= "";
						currentDomain = (DvdDomain)lParam1;
						switch(lParam1) {

							case (int)DvdDomain.AM_DVD_FIRST_PLAY_DOMAIN:	
								domain="First Play";
								break;
							case (int)DvdDomain.AM_DVD_VMGM_DOMAIN:
								domain="VMG-Menu";
								break;
							case (int)DvdDomain.AM_DVD_VTSM_DOMAIN:			
								domain="VTS-Menu";
								break;
							case (int)DvdDomain.AM_DVD_TITLE_DOMAIN:	
								domain="Title";
								break;
							case (int)DvdDomain.AM_DVD_STOP_DOMAIN:
								domain="Stop";
								break;

						}
						logForm.AddLog("Navigated to " +domain + " Domain" );
						this.statusBarPanel9.Text = domain;
						if(currentDomain == DvdDomain.AM_DVD_TITLE_DOMAIN ) {
							int pNumChapters = 0;
							hr = dvdInfo.GetNumberOfChapters(currentTitle, ref pNumChapters);
							// Maximum is set before Value; setting Value to 1 while Maximum is
							// below 1 would throw. As for CHAPTER_START, the flag keeps
							// ValueChanged from sending a chapter back to the navigator, also
							// when a lower Maximum cuts down the last title's chapter.
							ignoreChapterChange=true;
							this.ChapterSelector.Maximum=pNumChapters;
							this.ChapterSelector.Value = 1;
							ignoreChapterChange=false;
						}
						// Outside the title domain the timer refreshes the registers every 250 ms;
						// inside it, they are refreshed after each event.
						this.timer1.Enabled = currentDomain != DvdDomain.AM_DVD_TITLE_DOMAIN;

                        UpdateStatusBar();
						//display numeric updown control
						this.ChapterSelector.Visible = currentDomain == DvdDomain.AM_DVD_TITLE_DOMAIN;
						}
						#endregion
						break;
					case EventCode.EC_DVD_CMD_START:			// p1=cmdID
						// Only traced; the completion itself is handled in OnCmdComplete.
						if(pendingCmd)
							System.Diagnostics.Trace.WriteLine(" DvdCmdStart with pending");
						break;
					case EventCode.EC_DVD_CMD_END:				// p1=cmdID, p2=result
						OnCmdComplete(lParam1, lParam2);
						break;
					case EventCode.EC_DVD_STILL_ON:		// p2: duration in seconds
						#region EC_DVD_STILL_ON
						{
						string txt="";
						// In this code a zero lParam1 means a menu with buttons. Any other value
						// is a still, which also clears the title and chapter panels that the
						// button handler uses for button numbers.
						if(lParam1 == 0) {
							menuMode=MenuMode.Buttons;
							txt = "Navigated to Menu";
						} else { 
							menuMode=MenuMode.Still;
							this.statusBarPanel1.Text = null;
							this.statusBarPanel5.Text = null;
							txt = "Navigated to Still";
						}

						logForm.AddLog(string.Format("{0}, Duration {1} seconds", txt, lParam2.ToString()) );

						}
						#endregion
						break;
					case EventCode.EC_DVD_STILL_OFF:
						// Only a still is ended here; a menu stays in Buttons mode.
						if(menuMode == MenuMode.Still)
							menuMode = MenuMode.None;
						logForm.AddLog("Navigated from Still");
						break;
					case EventCode.EC_DVD_BUTTON_CHANGE:
						#region EC_DVD_BUTTON_CHANGE
						{
						// p1	= Total number of buttons within the menu; It is zero if there are no menu buttons.
						// p2	= Current button; This is one based. It is zero if there are no menu buttons.

						if(lParam1 <= 0)
						{
							// No buttons left, so the mouse handlers stop hit-testing.
							menuMode = MenuMode.None;
							logForm.AddLog("Navigated from Menu");
						}
						else
						{
							if(menuMode != MenuMode.Buttons)
								logForm.AddLog("Navigated to Menu");
							menuMode = MenuMode.Buttons;
							// While a menu is shown, the title panel holds the current button and
							// the chapter panel the button count. For example, p1=4 and p2=2 show
							// 2 and 4 and log "Menu Button 2 of 4 selected".
							this.statusBarPanel1.Text = lParam2.ToString();
							this.statusBarPanel1.ToolTipText="Current Button";
							this.statusBarPanel5.Text = lParam1.ToString();
							this.statusBarPanel5.ToolTipText="Number of Buttons";
							this.logForm.AddLog("Menu Button "+lParam2.ToString() + " of "+lParam1.ToString() + " selected");
						}
						}
                        #endregion
                        break;
                    case EventCode.EC_DVD_NO_FP_PGC:
                        // The disc has no first-play program chain, so the first title is started
                        // directly.
                        if(dvdControl != null)
                            hr = dvdControl.PlayTitle(1, DvdCmdFlags.DVD_CMD_FLAG_None, null );	//first title for now
                        break;
					case EventCode.EC_DVD_SUBPICTURE_STREAM_CHANGE:	// p1=New SP stream
						this.currentSubpic = lParam1;
						{
						string txt="";
						// -1 means no stream is selected; any other value is a stream number whose
						// language is looked up.
						if(lParam1==-1)
							txt="not set";
						else {
							int LCID = 0;
							dvdInfo.GetSubpictureLanguage(lParam1, ref LCID);
							txt = DecodeLCID(LCID);
						}
						this.logForm.AddLog("SubPic Stream now "+lParam1 + " (" + txt +")");
						}
						break;
					case EventCode.EC_DVD_AUDIO_STREAM_CHANGE:		// p1=new stream
						this.currentAudio = lParam1;
						{
						string txt="";
						if(lParam1==-1)
							txt="not set";
						else {
							int LCID = 0;
							dvdInfo.GetAudioLanguage(lParam1, ref LCID);
							txt = DecodeLCID(LCID);
							
						}
						this.logForm.AddLog("Audio Stream now "+lParam1 + " (" + txt +")");
						}
						break;
					case EventCode.EC_DVD_ANGLE_CHANGE:		// p1=number of angles * p2=current angle
						this.angleCount = lParam1;
						this.currentAngle = lParam2;
						this.logForm.AddLog("Angle Stream now "+lParam2);
						break;
					case EventCode.EC_DVD_PLAYBACK_STOPPED:				// p1=reason
						UpdateStatusBar();
						timer1.Enabled = false;
						btnRegisters.Enabled = false;
						btnfolder.Enabled = true;
						logForm.AddLog("Navigation Stopped" + lParam1);
						break;
					case EventCode.EC_DVD_VALID_UOPS_CHANGE:	// p1=prohibited user operations
						// Each toolbar control is enabled when its prohibited bit is clear. For
						// example, lParam1 = 0x00080008 sets the Stop and Pause_On bits, which
						// disables Stop and Pause and enables the rest.
						prohibitedUops = lParam1;
						btnprevChap.Enabled	= (prohibitedUops & UOP_FLAG_PlayPrev_Or_Replay_Chapter) == 0;
						btnpause.Enabled		= (prohibitedUops & UOP_FLAG_Pause_On) == 0;			
						btnstop.Enabled = (prohibitedUops & UOP_FLAG_Stop) == 0;
						btnnextChap.Enabled		= (prohibitedUops & UOP_FLAG_PlayNext_Chapter) == 0;
						ChapterSelector.Enabled		= (prohibitedUops & UOP_FLAG_Play_Chapter) == 0;
						btnDiskMenu.Enabled	= (prohibitedUops & UOP_FLAG_ShowMenu_Title) == 0;
						btnRootMenu.Enabled	= (prohibitedUops & UOP_FLAG_ShowMenu_Root) == 0;
						logForm.ShowProhibited(prohibitedUops);
						break;
					case EventCode.EC_DVD_BUTTON_AUTO_ACTIVATED: // Button activated due to button default time out. p1: button number being activated
						this.logForm.AddLog("Menu Button "+lParam1+" auto-activated");
						break;
					case EventCode.EC_DVD_ERROR:		// fail
					{
						string lString="";
						// Every DVD error is logged as fatal and stops playback, whatever its
						// code.
						switch(lParam1) {
							case 1: lString = "An unexpected error encountered"; 														break;
							case 2: lString = "The key exchange for DVD copy-protection failed";										break;
							case 3: lString = "Volume is not correctly authored to the DVD-Video Specification";						break;
							case 4: lString = "Volume cannot be played because it is not authored to play in the system region.";		break;
							case 5: lString = "Parental Level Too Low"; 																break;
							case 6: lString = "Macrovision® distribution failed";														break;
							case 7: lString = "Volume cannot be played because the system region does not match the decoder region"; 	break;
							case 8: lString = "Volume cannot be played because the disc is not authored to be played in the decoder's region"; 	break;
							default: lString = "Unknown Error";															break;
						}
                        this.logForm.AddError(true, lString);
						btnstop_Click(null,null);
						break;
				    }
					case EventCode.EC_DVD_WARNING:	// warning
					{
						string lString="";
						bool fatal=false;
						// Only codes 4 to 6, the file errors, are fatal and stop playback; the
						// others are only logged.
						switch(lParam1) {
							case 1: lString = "DVD is not correctly authored to DVD Video Specification"; 	break;
							case 2: lString = "Stream Format not supported"; 								break;
							case 3: lString = "Illegal Navigation (VM) Command encountered"; 				break;
							case 4: lString = "Error opening a file"; fatal=true;							break;
							case 5: lString = "File seek error"; fatal=true; 								break;
							case 6: lString = "File read error"; fatal=true;								break;
							default: lString = "Unknown warning";											break;
						}
						this.logForm.AddError(fatal, lString);
						if(fatal)
							this.btnstop_Click(null,null);
						break;
					}

                    case EventCode.EC_COMPLETE:
						this.logForm.AddLog("Completed");
						break;
					case EventCode.EC_ACTIVATE:
						if(lParam1!=0)
							logForm.AddLog("DVD Navigation activated");
						else
							logForm.AddLog("DVD Navigation inactive");
						break;

                    // These events are accepted without action, but still pass through the
                    // register refresh and FreeEventParams below.
                    case EventCode.EC_DVD_CURRENT_TIME:
                        break;
                    case EventCode.EC_DVD_CHAPTER_AUTOSTOP:
                        break;
                    case EventCode.EC_DVD_PLAYBACK_RATE_CHANGE:
                        break;
                    case EventCode.EC_DVD_PARENTAL_LEVEL_CHANGE:
                        break;
                    case EventCode.EC_DVD_ANGLES_AVAILABLE:
                        break;
                    case EventCode.EC_DVD_PLAYPERIOD_AUTOSTOP:
                        break;
                    case EventCode.EC_DVD_DISC_EJECTED:
                        break;
                    case EventCode.EC_DVD_DISC_INSERTED:
                        break;
				}

				// Register values are refreshed after each event, so the log window stays current
				// even while the timer is off in the title domain.
				timer1_Tick(null, null);

				// Each event's parameters are freed before the next GetEvent, and a failure here
				// also ends the loop.
				hr = mediaEvent.FreeEventParams(lEventCode, lParam1, lParam2);

            } while(hr == 0);
		}

		void OnCmdComplete(int cmdId, int cmdResult)
		{
			// Completions are ignored unless a tracked command is pending and the info interface
			// still exists.
			if(!pendingCmd || dvdInfo == null)
				return;
			IDvdCmd lRes = null;
			// Maps the command id from EC_DVD_CMD_END to its command object; this returns a new
			// reference that has to be released.
			int hr = dvdInfo.GetCmdFromEvent(cmdId, ref lRes);
			if(hr!=0 || lRes == null) 
			{
				System.Diagnostics.Trace.WriteLine("!!!DVD OnCmdComplete GetCmdFromEvent failed!!!");
                return;
			}
			// A completion for another command releases only its own reference and keeps the
			// tracked command pending.
			if(lRes != cmdContext.Cmd)
			{
				System.Diagnostics.Trace.WriteLine("DVD OnCmdComplete UNKNOWN CMD!!!");
				Marshal.ReleaseComObject(lRes);
				lRes = null;
				return;
			}

			// Two references are dropped: the one from GetCmdFromEvent and the one stored in
			// cmdContext when the command was issued.
			Marshal.ReleaseComObject(lRes);
			lRes = null;

			Marshal.ReleaseComObject(cmdContext.Cmd);
			cmdContext.Cmd=null;
			
			pendingCmd=false;
			this.UpdateButtons();
		}
		#endregion

		#region Misc
        void UpdateButtons() {
			// Nothing changes unless playState differs from the state last drawn.
			if(this.playState != this.lastPlayState) {
				// Every control in the toolbar panel gets default colours and is enabled again,
				// including any the prohibited-operations mask disabled. Only the button for the
				// current state is then greyed and disabled; NoGraph leaves all enabled.
				ResetColors(this.panel1);

				if(this.playState == PlayState.Playing) {
					this.btnplay.BackColor = System.Drawing.SystemColors.ControlDark;
					this.btnplay.Enabled = false;
					this.btnExit.Enabled = false;
					this.btnfolder.Enabled = false;
				}
				if(this.playState == PlayState.Stopped) {
					this.btnstop.BackColor = System.Drawing.SystemColors.ControlDark;
					this.btnstop.Enabled = false;
					this.btnExit.Enabled = true;
					this.btnfolder.Enabled = true;
				}
				if(this.playState == PlayState.Paused) {
					this.btnpause.BackColor = System.Drawing.SystemColors.ControlDark;
					this.btnpause.Enabled = false;
					this.btnExit.Enabled = false;
					this.btnfolder.Enabled = false;
				}
                this.lastPlayState = playState;
			}
		}
		private void MainForm_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// reset to default
			Cursor.Current = Cursors.Default; 

			// Change the cursor if on a button.
			if(this.dvdControl == null ||  menuMode != MenuMode.Buttons)
				return;

			DsPoint pt = default(DsPoint);
			pt.X=e.X;
			pt.Y=e.Y;
			int buttonAtPos = 0;
            dvdInfo.GetButtonAtPosition(pt, ref buttonAtPos);
			// SelectAtPosition highlights the button under the point; the hand cursor appears only
			// when a button is there and the selection succeeds.
			if (	(buttonAtPos> 0) && dvdControl.SelectAtPosition(pt)==0)
				Cursor.Current = Cursors.Hand;
		}  

        private void MainForm_MouseDown(object sender, MouseEventArgs e)
        {
            if (this.dvdControl == null || menuMode != MenuMode.Buttons)
                return;
            logForm.AddLog("Current Button activated");

            DsPoint pt = default(DsPoint);
            pt.X = e.X;
            pt.Y = e.Y;
            // Activates the menu button under the click, given in the form's client coordinates.
            dvdControl.ActivateAtPosition(pt);
        }

		#endregion

		private static int FindLast(string cSearchFor, string cSearchIn)
		{
			// Index plus one, so 0 means not found and any positive value means found. The search
			// is case-sensitive, which is why callers compare against an upper-cased path.
			return cSearchIn.LastIndexOf(cSearchFor)+1;
		}

		private void ResetColors(Control control) 
		{
			// Recurses through the control tree; a control with no children only gets its own
			// colours reset.
			control.BackColor = System.Drawing.SystemColors.Control;
			control.ForeColor = System.Drawing.SystemColors.ControlText;
			if (this.HasChildren)
				foreach(Control c in control.Controls)
				{
					ResetColors(c);
					c.Enabled=true;
				}
		}
		
		
		// chapter selector
		private void ChapterSelector_ValueChanged(object sender, EventArgs e)
		{
			// Only changes made by the user reach the navigator; changes the event handler makes
			// under ignoreChapterChange are skipped.
			if (ignoreChapterChange==false && dvdControl != null)
			{
				dvdControl.PlayChapter((int)ChapterSelector.Value, DvdCmdFlags.DVD_CMD_FLAG_Flush | DvdCmdFlags.DVD_CMD_FLAG_Block, cmdContext);
				// Focus moves off the up-down control onto the play button.
				this.btnplay.Select();
			}
		}

		// show or hide the registers window
		private void btnRegisters_Click(object sender, EventArgs e)
		{
			// Making this form the owner keeps the registers window above it and hides it along
			// with the form.
			logForm.Owner = this;
			if(logForm.Visible == false)
			{
				logForm.Show();
				return;
			}
			logForm.Hide();

		}

		private void timer1_Tick(object sender, EventArgs e)
		{
			/* UPDATE  THE REGISTER VALUES   */
			if(dvdInfo==null)
				return;

			// The timer is paused while the registers are read, so a slow read cannot stack up
			// further ticks, and is then left as it was.
			bool running = this.timer1.Enabled;
			this.timer1.Enabled = false;
			// Copies the navigator's system and general registers into the shared static arrays,
			// then shows them in the registers window.
			dvdInfo.GetAllSPRMs(sprmRegisters);	
			dvdInfo.GetAllGPRMs(gprmRegisters);	
			this.logForm.ShowSystemRegisters(sprmRegisters);
			this.logForm.ShowGeneralRegisters(gprmRegisters);
			this.timer1.Enabled = running;
		}

		private void btnExit_Click(object sender, System.EventArgs e)
		{

            // Saved so MainForm_Activated reopens the registers window at the next start; closing
            // the form any other way does not save it.
            IniFile.SetIniBool("RegWinVisible", logForm.Visible);
			this.Close();
		}
    }
}

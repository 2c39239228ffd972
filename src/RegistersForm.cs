/*
 * Shows a log list in a tool window under a panel of three labels: prohibited user operations,
 * system registers and general registers. Callers push text in through the public methods, and
 * nothing here reads the player itself. Closing by the user only hides the window, so the same
 * instance keeps its log and can be shown again.
 */
namespace CALVABEX {
    using System;
    using System.ComponentModel;
    using System.Windows.Forms;

    /// <summary>
    /// Registers and log window: the DVD log, the prohibited user operations and the system
    /// and general registers.
    /// </summary>
    public class RegistersForm : Form {
        private System.Windows.Forms.Panel registerPanel;
        private System.Windows.Forms.Label uopsLabel;
        private System.Windows.Forms.Label sprmLabel;
        private System.Windows.Forms.Label gprmLabel;
        private System.Windows.Forms.ListBox logList;

        // user operations, one per bit of the prohibited mask
        static readonly string[] uopNames = {
            "Title or Time Play", "Chapter Play", "Title Play", "Stop", "Return", "Chapter or Time Search",
            "Previous Chapter", "Next Chapter", "Forward Scan", "Backward Scan", "Title Menu", "Root Menu",
            "SubPic Menu", "Audio Menu", "Angle Menu", "Chapter Menu", "Resume", "Button", "Still Off",
            "Pause", "Audio Stream", "SubPic Stream", "Angle", "Karaoke Mode", "Video Mode" };

        public RegistersForm() {
            InitializeComponent();
        }

        private void InitializeComponent() {
            this.registerPanel = new System.Windows.Forms.Panel();
            this.uopsLabel = new System.Windows.Forms.Label();
            this.sprmLabel = new System.Windows.Forms.Label();
            this.gprmLabel = new System.Windows.Forms.Label();
            this.logList = new System.Windows.Forms.ListBox();
            this.registerPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // registerPanel
            // 
            this.registerPanel.Controls.Add(this.uopsLabel);
            this.registerPanel.Controls.Add(this.gprmLabel);
            this.registerPanel.Controls.Add(this.sprmLabel);
            this.registerPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.registerPanel.Name = "registerPanel";
            this.registerPanel.Size = new System.Drawing.Size(440, 60);
            // 
            // sprmLabel
            // 
            this.sprmLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.sprmLabel.Name = "sprmLabel";
            this.sprmLabel.Size = new System.Drawing.Size(440, 20);
            this.sprmLabel.Text = "SPRM";
            // 
            // gprmLabel
            // 
            this.gprmLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.gprmLabel.Name = "gprmLabel";
            this.gprmLabel.Size = new System.Drawing.Size(440, 20);
            this.gprmLabel.Text = "GPRM";
            // 
            // uopsLabel
            // 
            this.uopsLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.uopsLabel.Name = "uopsLabel";
            this.uopsLabel.Text = "Prohibited";
            // 
            // logList
            // 
            this.logList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.logList.IntegralHeight = false;
            this.logList.Name = "logList";
            // 
            // RegistersForm
            // 
            this.ClientSize = new System.Drawing.Size(440, 300);
            this.Controls.Add(this.logList);
            this.Controls.Add(this.registerPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Name = "RegistersForm";
            this.ShowInTaskbar = false;
            this.Text = "DVD Registers and Log";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.RegistersForm_FormClosing);
            this.registerPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private void RegistersForm_FormClosing(object sender, FormClosingEventArgs e) {
            // the close box only hides the window, so the Registers button can show it again
            if (e.CloseReason != CloseReason.UserClosing)
                return;
            // Cancelling keeps the form and its log list alive; any other close reason returned
            // above and lets the form close normally.
            e.Cancel = true;
            this.Hide();
        }

        /// <summary>
        /// Adds a line to the log.
        /// </summary>
        public void AddLog(string text) {
            this.logList.Items.Add(text);
            // Scrolling to the last item keeps the newest line in view as the log grows.
            this.logList.TopIndex = this.logList.Items.Count - 1;
        }

        /// <summary>
        /// Clears the log.
        /// </summary>
        public void ClearLog() {
            this.logList.Items.Clear();
        }

        /// <summary>
        /// Adds an error (fatal) or warning line to the log.
        /// </summary>
        public void AddError(bool fatal, string text) {
            this.AddLog((fatal ? "Error: " : "Warning: ") + text);
        }

        /// <summary>
        /// Shows the prohibited user operations.
        /// </summary>
        public void ShowProhibited(long uops) {
            var names = new System.Collections.Generic.List<string>();
            // Bit i names uopNames[i]. For example, 0xC2 sets bits 1, 6 and 7 and gives "Chapter
            // Play, Previous Chapter, Next Chapter"; bits from 25 up show only in the hex value,
            // and 0 gives an empty list after the colon.
            for (int i = 0; i < uopNames.Length; i++)
                if ((uops & (1L << i)) != 0)
                    names.Add(uopNames[i]);
            this.uopsLabel.Text = string.Format("Prohibited 0x{0:X8}: {1}", uops, string.Join(", ", names));
        }

        /// <summary>
        /// Shows the system registers (SPRM).
        /// </summary>
        public void ShowSystemRegisters(short[] sprm) {
            // SPRM 8 holds the button number times 1024
            this.sprmLabel.Text = string.Format("SPRM  Title {0}  Chapter {1}  Audio {2}  SubPic {3}  Angle {4}  Button {5}",
                sprm[4], sprm[7], sprm[1], sprm[2], sprm[3], sprm[8] / 1024);
        }

        /// <summary>
        /// Shows the general registers (GPRM).
        /// </summary>
        public void ShowGeneralRegisters(short[] gprm) {
            // A short[] is not an object[], so the generic Join overload is used and each register
            // prints as a signed decimal number.
            this.gprmLabel.Text = "GPRM  " + string.Join(" ", gprm);
        }
    }
}

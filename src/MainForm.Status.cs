namespace CALVABEX {
    using System;
    using DirectShow;

    public partial class MainForm {

        /// <summary>
        /// Refreshes the status bar from the play state, the position on the disc and the
        /// current video attributes.
        /// </summary>
        void UpdateStatusBar()
        {
            bool open = this.dvdInfo != null;
            // in a menu or a still the title and chapter panels are left to the DVD events
            if (this.menuMode == MenuMode.None) {
                this.statusBarPanel1.Text = open ? this.currentTitle.ToString() : null;
                this.statusBarPanel1.ToolTipText = "Title number";
                this.statusBarPanel5.Text = open ? this.currentChapter.ToString() : null;
                this.statusBarPanel5.ToolTipText = "Chapter";
            }
            this.statusBarPanel2.Text = open ? string.Format("{0:00}:{1:00}:{2:00}:{3:00}",
                this.totalTime.Hours, this.totalTime.Minutes, this.totalTime.Seconds, this.totalTime.Frames) : null;
            switch (this.playState) {
                case PlayState.Playing: this.statusBarPanel6.Text = "Playing"; break;
                case PlayState.Paused: this.statusBarPanel6.Text = "Paused"; break;
                case PlayState.Stopped: this.statusBarPanel6.Text = "Stopped"; break;
                default: this.statusBarPanel6.Text = null; break;
            }
            // the domain panel is set by the domain change event
            if (!open)
                this.statusBarPanel9.Text = null;

            DvdVideoAttributes video = default(DvdVideoAttributes);
            if (!open || this.dvdInfo.GetCurrentVideoAttributes(ref video) < 0) {
                this.statusBarPanel7.Text = this.statusBarPanel10.Text = this.statusBarPanel4.Text = this.statusBarPanel8.Text = null;
                return;
            }
            this.statusBarPanel7.Text = string.Format("{0}x{1}", video.SourceResolutionX, video.SourceResolutionY);
            this.statusBarPanel10.Text = string.Format("{0}:{1}", video.AspectX, video.AspectY);
            this.statusBarPanel4.Text = string.Format("{0} fps", video.FrameRate);
            this.statusBarPanel8.Text = video.Compression == DvdVideoCompression.Mpeg2 ? "MPEG-2"
                : video.Compression == DvdVideoCompression.Mpeg1 ? "MPEG-1" : "Other";
        }
    }
}

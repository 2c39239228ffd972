namespace CALVABEX {
    /// <summary>
    /// Play state.
    /// </summary>
    public enum PlayState {
        NoGraph,
        Playing,
        Paused,
        Stopped
    }

    /// <summary>
    /// Menu mode.
    /// </summary>
    public enum MenuMode {
        None,
        Buttons,    // a menu with buttons
        Still
    }
}

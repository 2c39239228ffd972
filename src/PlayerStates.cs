namespace CALVABEX {
    /// <summary>
    /// Play state.
    /// </summary>
    public enum C0 {
        B2,     // no graph
        C2,     // playing
        D2,     // paused
        E2      // stopped
    }

    /// <summary>
    /// Menu mode.
    /// </summary>
    public enum D0 {
        B3,     // none
        C3,     // menu with buttons
        D3      // still
    }
}

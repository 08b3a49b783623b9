namespace TakReplay.DockPanes
{
    /// <summary>
    /// Modes of the recordings pane; an enum value means exactly one applies at a time.
    /// </summary>
    enum RecorderState
    {
        Listing,
        CreateLocal,
        CreateServer,
        Recording,
        Downloading
    }
}

namespace Veltelio
{
    /// <summary>
    /// Numeric values are the codes sent on the wire; keep them fixed when adding entries.
    /// </summary>
    public enum CommandType
    {
        UpdateProject = 0,

        /// <summary>Current panel info has changed. Sent to the client to update info about this panel</summary>
        UpdatePanelInfo = 1,
        /// <summary>Current zone info has changed. Sent to the client to update info about this zone</summary>
        UpdateZoneInfo = 2,
        /// <summary>Quit the application. Sent from the client if Window-xp is shutting down</summary>
        QuitApp = 3,
        /// <summary>Prompt the client to show a fatal error message in a message box</summary>
        SendFatalLog = 4,
        // prompt the client to show an debug message in a message box
        DebugLog = 5,
        /// <summary>Prompt the user to type something in the client program. Responses are sent back to the server with ShowMessageResponse</summary>
        ShowMessage = 6,
        /// <summary>Prompt the client to log a serial log string. Used for debugging the serial port.</summary>
        LogState = 7,
        /// <summary>
        /// Prompt the client to log a message in the server log.
        /// 
        /// This sets the log filename and starts the log message running.
        /// </summary>
        WriteLogLine = 8,
        GetStatus = 9,
        UpdateSoftware = 10,
    }

    /// <summary>
    /// These single bytes frame messages, so they must not appear unescaped inside message bodies.
    /// </summary>
    public static class SmuxControlBytes
    {
        /// <summary>Start of message</summary>
        public const byte MessageBegin = 0x01;
        /// <summary>End of message</summary>
        public const byte MessageEnd = 0x02;
        /// <summary>Start of an error message</summary>
        public const byte ErrorBegin = 0x05;
        /// <summary>Start of a debug message (DebugLog only)</summary>
        public const byte DebugBegin = 0x06;
        /// <summary>Start of a header message.</summary>
        public const byte HeaderBegin = 0x07;
    }
}

namespace garvafen.Model
{
    /// <summary>The kind of message a warning window shows.</summary>
    public enum WarningMsgWinType
    {
        OK,
        Warning,
        Error
    }
}

namespace LoginGui.Interfaces
{
    /// <summary>
    /// What a view was doing when the server could not be reached.
    /// </summary>
    public enum OfflineType
    {
        kGeneric,
        kChangePassword,
    }
}

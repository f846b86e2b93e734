namespace LoginGui.Interfaces
{
    /// <summary>
    /// Shows that a login API call could not reach the server; OfflineHandlerType tells what was tried.
    /// </summary>
    public interface IOfflineErrorHandler
    {
        OfflineType OfflineHandlerType { get; }

        void HandleOfflineError(string message);
    }
}

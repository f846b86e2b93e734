namespace LoginGui.Interfaces
{
    /// <summary>
    /// Shows the error of a failed login API call.
    /// </summary>
    public interface IApiErrorHandler
    {
        string ErrorMessage { get; }

        void HandleError(string errorMessage);
    }
}

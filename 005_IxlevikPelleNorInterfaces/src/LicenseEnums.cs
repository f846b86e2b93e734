namespace Ixlevik.PelleNor.Interfaces
{
    #region Public Interface
    #region Enumerations

    /// <summary>
    /// Provides diagnose operation options.
    /// </summary>
    public enum eDiagnoseOption
    {
        /// <summary>
        /// Values are explicit and not contiguous (0, 1, 2, 100), so code must not treat the enum
        /// as a range or loop over it.
        /// </summary>
        kNoded = 0,
        kFneServer = 1,
        kFRConnection = 2,
        kActivationService = 100
    }

    /// <summary>
    /// Describes the kind of an offline request.
    /// </summary>
    public enum eOfflineRequestType
    {
        /// <summary>
        /// Explicit values, so reordering the members does not change what each one means.
        /// </summary>
        kActivation = 0,
        kDeactivation = 1,
        kSync = 2
    }
    #endregion
    #endregion
}

namespace Ixlevik.Licensing
{
    /// <summary>
    /// Provides collection of details on features users.
    /// </summary>
    public interface IFeatureUserInfo
    {
        /// <summary>
        /// user name.
        /// </summary>
        string User
        {
            get;
        }

        /// <summary>
        /// host name.
        /// </summary>
        string Host
        {
            get;
        }

        /// <summary>
        /// Number of pool entries hold by the user.
        /// </summary>
        int Count
        {
            // Number of pool entries held, so one user can hold more than one.
            get; 
        }
    }
}

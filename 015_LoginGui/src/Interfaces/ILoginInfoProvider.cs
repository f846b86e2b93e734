using LoginApi.Interfaces;

namespace LoginGui.Interfaces
{
    /// <summary>
    /// Gives the credentials that GuiLoginManager.PerformLogin logs in with.
    /// </summary>
    public interface ILoginInfoProvider
    {
        ILoginInfo GetLoginInfo();
    }
}

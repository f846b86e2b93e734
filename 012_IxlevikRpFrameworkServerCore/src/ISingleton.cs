namespace Ixlevik.RpFramework
{
	/// <summary>
	/// Marks a server object class of which the server holds a single instance (XPServerRemote, and
	/// the XPSession of a channel).
	/// </summary>
	public interface ISingleton
	{
	}
}

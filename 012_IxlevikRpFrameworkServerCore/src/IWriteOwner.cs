/*
 * Exposes a lock-owner identifier string and whether that owner is disposed.
 */
namespace Ixlevik.RpFramework.Server.Core {
	public interface IWriteOwner {
		string LockOwnerId 	{ get; }
		bool Disposed { get; }
	}

}

using Stream = System.IO.Stream;
using MultiValue;

namespace Ixlevik.RpFramework.Communication
{
	/// <summary>
	/// Event type for notifying receivers of the contents of a PushPullMemoryStream object that we are open for business.
	/// </summary>
	/// <param name="dst">PushPullMemoryStream object that holds the undelivered contents of the stream.</param>
	public delegate void StreamOpenEvent(PushPullMemoryStream dst);

	/// <summary>
	/// Event type for notifying the SendEngine that it needs to either restart
	/// after a pause, or pause sending prior to the queue getting empty after the Flush call.
	/// </summary>
	public delegate void SyncSendEvent(uint streamId, bool startSend);
}

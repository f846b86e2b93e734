/*
 * Declares one operation that hands a byte array over for sending.
 */
namespace Ixlevik.RpFramework.Server.Core {
	public interface ISendableChannel {
		void Send(byte[] i_data);
	}
}

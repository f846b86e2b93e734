/*
 * Declares the registry of log channels: registering and unregistering them, enabling and
 * disabling them, looking them up by id, and listing them.
 */
using System.Collections.Generic;

namespace Ixlevik.Platform.Logger.Interfaces
{
  public interface ILogChannelsRepository
  {
    ILogChannel RegisterChannel(string i_channelId, string i_description);
    void UnregisterChannel(ILogChannel i_channel);
    void EnableChannel(ILogChannel i_channel);
    void DisableChannel(ILogChannel i_channel);
    ILogChannel GetLogChannelById(string i_channelId);
    IList<ILogChannel> RegisteredChannels { get; }
  }
}

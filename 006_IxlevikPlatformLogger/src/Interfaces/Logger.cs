/*
 * Extension methods that let any ILogger query and manage log channels. Each method ignores the
 * logger it is called on and forwards to the shared
 * LogConfiguration.Configuration.ChannelsRepository.
 */
namespace Ixlevik.Platform.Logger.Interfaces
{
    public static class Logger
    {
        #region Methods - Public methods

        public static bool IsChannelEnabled(this ILogger i_logger, string i_channelId)
        {
            ILogChannel channel = LogConfiguration.Configuration.ChannelsRepository.GetLogChannelById(i_channelId);

            // An unregistered id makes the repository return null, so it counts as disabled, the
            // same as a channel whose Enable is false.
            return ((channel != null) && (channel.Enable == true));
        }

        public static ILogChannel GetLogChannelById(this ILogger i_logger, string i_channelId)
        {
            return LogConfiguration.Configuration.ChannelsRepository.GetLogChannelById(i_channelId);
        }

        public static ILogChannel RegisterChannel(this ILogger i_logger, string i_channelId, string i_description)
        {
            return LogConfiguration.Configuration.ChannelsRepository.RegisterChannel(i_channelId, i_description);
        }

        public static void UnregisterChannel(this ILogger i_logger, ILogChannel i_channel)
        {
            LogConfiguration.Configuration.ChannelsRepository.UnregisterChannel(i_channel);
        }

        #endregion
    }
}

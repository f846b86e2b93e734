using System;
using System.Collections.Generic;
using System.Linq;
using Ixlevik.Platform.Logger.Interfaces;

namespace Ixlevik.Platform.Logger.Impl
{
    /// <summary>
    /// This class is a repository for the log channels.
    /// It implements all the logic for registering, unregistering and iterating over log channels.
    /// </summary>
    internal class LogChannelsRepository : ILogChannelsRepository
    {
        /// <summary>
        /// The bool value mirrors the channel's Enable flag; both are updated together under the
        /// same lock.
        /// </summary>
        private Dictionary<ILogChannel, bool> m_channels = new Dictionary<ILogChannel, bool>();
        private object m_channelSync = new object();

        #region ILogChannelsRepository Members

        /// <summary>
        /// This function will register a channel to the targets repository.
        /// </summary>
        /// <param name="i_channelId">The channel's ID.</param>
        /// <param name="i_description">The channel's description.</param>
        /// <returns></returns>
        public ILogChannel RegisterChannel(string i_channelId, string i_description)
        {
            ILogChannel channelInfo;

            // The lookup and the Add are done under the same lock, so two concurrent calls with a
            // new id cannot both reach Add.
            lock (m_channelSync)
            {
                channelInfo = GetLogChannelById(i_channelId);

                //If there is no such channel exists in the repository, we will create a new one and register it.
                if (channelInfo == null)
                {
                    // An existing channel is returned unchanged, even if a different description is
                    // passed.
                    channelInfo = new LogChannel(i_channelId, i_description);
                    m_channels.Add(channelInfo, true);
                }
            }

            return channelInfo;
        }

        /// <summary>
        /// This function will unregister a channel from the targets repository.
        /// </summary>
        /// <param name="i_channelInfo">The channel to be unregistered.</param>
        public void UnregisterChannel(ILogChannel i_channelInfo)
        {
            lock (m_channelSync)
            {
                m_channels.Remove(i_channelInfo);
            }
        }

        /// <summary>
        /// This function performs a lookup throughout the registered channels by channel ID.
        /// </summary>
        /// <param name="i_channelId">The channel ID to lookup for.</param>
        /// <returns>Returns either the channel (if it exists) or null (in case it was not found).</returns>
        public ILogChannel GetLogChannelById(string i_channelId)
        {
            ILogChannel retChannel = null;

            // Any exception during the scan, such as a channel with a null id, yields null instead
            // of propagating.
            try
            {
                lock (m_channelSync)
                {
                    foreach (var channel in m_channels.Keys)
                    {
                        // The scan continues after a match, so with duplicate ids the last one
                        // enumerated wins.
                        if (channel.Id.Equals(i_channelId))
                        {
                            retChannel = channel;
                        }
                    }
                }
            }
            catch (Exception)
            {
                retChannel = null;
            }

            return retChannel;
        }

        /// <summary>
        /// This function gives access to the list of the registered targets.
        /// </summary>
        public IList<ILogChannel> RegisteredChannels
        {
            get
            {
                lock (m_channelSync)
                {
                    // Returns a snapshot copy, so callers can iterate without holding the lock.
                    return m_channels.Keys.ToList();
                }
            }
        }

        #endregion

        /// <summary>
        /// This function enables the specified channel.
        /// NOTE: It also enables all log messages that are related to this channel.
        /// </summary>
        /// <param name="i_channel">The channel to be enabled.</param>
        public void EnableChannel(ILogChannel i_channel)
        {
            lock (m_channelSync)
            {
                if (m_channels.ContainsKey(i_channel))
                {
                    // The cast assumes the channel is a LogChannel; any other ILogChannel
                    // implementation gives a null reference here.
                    m_channels[i_channel] = true;
                    (i_channel as LogChannel).Enable = true;
                }
            }
        }

        /// <summary>
        /// This function disables the specified channel.
        /// NOTE: It also disables all log messages that are related to this channel.
        /// </summary>
        /// <param name="i_channel">The channel to be disabled.</param>
        public void DisableChannel(ILogChannel i_channel)
        {
            lock (m_channelSync)
            {
                if (m_channels.ContainsKey(i_channel))
                {
                    m_channels[i_channel] = false;
                    (i_channel as LogChannel).Enable = false;
                }
            }
        }

        /// <summary>
        /// This function checks if the specified channel is enabled or disabled.
        /// </summary>
        /// <param name="i_channel">The channel.</param>
        /// <returns>Returns true if the channel is enabled, else - returns false.</returns>
        internal bool IsLogChannelEnabled(ILogChannel i_channel)
        {
            lock (m_channelSync)
            {
                if (m_channels.ContainsKey(i_channel))
                    return m_channels[i_channel];
            }

            // Channels that were never registered, or were unregistered, count as disabled.
            return false;
        }
    }
}

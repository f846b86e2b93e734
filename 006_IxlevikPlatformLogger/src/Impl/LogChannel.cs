/*
 * Named log channel whose equality and hash use both id and description. Two instances with the
 * same pair are one key in the channels repository's dictionary, and the same id with a different
 * description is a different key.
 */
using Ixlevik.Platform.Logger.Interfaces;

namespace Ixlevik.Platform.Logger.Impl
{
    public class LogChannel : ILogChannel
    {
        public LogChannel(string i_id, string i_description)
        {
            m_id = i_id;
            m_description = i_description;
            // Channels start enabled; only code in this assembly can change Enable, as the
            // repository's enable and disable methods do.
            Enable = true;
        }

        public bool Enable { get; internal set; }

        public string Id
        {
            get { return m_id; }
        }

        public string Description
        {
            get { return m_description; }
        }

        private string m_id;

        private string m_description;

        #region Overrides

        public override int GetHashCode()
        {
            return m_id.GetHashCode() ^ m_description.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            LogChannel newChannelInfo = obj as LogChannel;
            if (newChannelInfo == null)
            {
                return false;
            }

            return m_id.Equals(newChannelInfo.m_id) && m_description.Equals(newChannelInfo.m_description);       
        }

        #endregion
    }
}

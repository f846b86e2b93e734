/*
 * Carries one log event's details to event handlers as settable properties. The seven values are
 * copied straight from the constructor arguments with no checks, so nulls pass through unchanged.
 */
using System;

namespace Ixlevik.Platform.Logger.Interfaces
{
    public class LogMessageEventArgs : EventArgs
    {
        #region Constructor

        public LogMessageEventArgs(string i_loggerId, string i_level, string i_message, DateTime i_date, string i_threadId, string i_threadName, string i_channel)
        {
            this.LoggerId = i_loggerId;
            this.Level = i_level;
            this.Message = i_message;
            this.Date = i_date;
            this.ThreadId = i_threadId;
            this.ThreadName = i_threadName;
            this.Channel = i_channel;
        }

        #endregion Constructor

        #region Methods - Public methods

        public string LoggerId { get; set; }

        public string Level { get; set; }

        public string Message { get; set; }

        public string ThreadId { get; set; }

        public string ThreadName { get; set; }

        public DateTime Date { get; set; }

        public string Channel { get; set; }

        /// <summary>
        /// Lists the fields in a fixed order that differs from the constructor's, with Date second.
        /// Date is formatted with the current culture's default DateTime format.
        /// </summary>
        public override string ToString()
        {
            return string.Format("LoggerId = {0}, Date = {1}, Level = {2}, ThreadId = {3}, ThreadName = {4}, Message = {5}, Channel = {6}", this.LoggerId, this.Date, this.Level, this.ThreadId, this.ThreadName, this.Message, this.Channel);
        }

        #endregion
    }
}

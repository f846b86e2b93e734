/*
 * Loads error definitions from an XML resource embedded in the assembly and uses them to turn a
 * ServerError into a message and a suggestion. The constructor reads the resource once and fills a
 * table keyed by the lowercased errorCode attribute. Format looks up the error's lowercased name
 * in that table, then replaces each of the error's keys in the message and suggestion text with
 * the key's value. If the resource is absent or has no root element, the table stays empty and
 * Format returns a "Formatting info is missing" text.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.IO;
using System.Reflection;

namespace Ixlevik.PelleNor.ClientProxy
{
    #region ErrorDefinitionFile
    /// <summary>
    /// Reads ErrorDefinitionFile - (resource file embeded)
    /// </summary>
    internal class ErrorDefinitionFile
    {
        private class ErrorFormattingInfo
        {
            /// <summary>
            /// Key - lowercase to make comparison case insensitive!
            /// </summary>
            public string Key { get; private set; }

            /// <summary>
            /// Error Code in string representation
            /// </summary>
            public string Code { get; private set; }
            /// <summary>
            /// Error Message
            /// </summary>
            public string Message { get; private set; }
            /// <summary>
            /// Error Suggestion
            /// </summary>
            public string Suggestion { get; private set; }

            /// <summary>
            /// Cleans text that was indented inside the XML. A leading CRLF is dropped, and the run
            /// of characters before the first letter or digit is taken as the indent and removed
            /// wherever it occurs. Example: "\r\n    Disk full.\r\n    Retry" becomes "Disk
            /// full.\r\nRetry".
            /// </summary>
            private string strip(string input)
            {
                int pos = input.IndexOf("\r\n");
                if (pos == 0 && input.Length > 0)
                {
                    input = input.Substring(2);
                }

                for (pos = 0; pos < input.Length; pos++)
                {
                    if (Char.IsLetterOrDigit(input[pos]))
                    {
                        break;
                    }
                }

                // The pos < Length test leaves text with no letter or digit unchanged, instead of
                // erasing it.
                if (pos > 0 && pos < input.Length)
                {
                    string prefix = input.Substring(0, pos);
                    return input.Replace(prefix, "");
                }
                return input;
            }

            /// <summary>
            /// Message and Suggestion are set only when the element's first child is plain text. A
            /// CDATA section or a nested element leaves them null.
            /// </summary>
            public ErrorFormattingInfo(XmlElement node)
            {
                Code = node.GetAttribute("errorCode").ToLower();
                Key = Code;

                XmlElement elm = node.FindChild("message");
                if (elm != null && elm.FirstChild is XmlText)
                {
                    Message = strip(elm.InnerText);
                }
                elm = node.FindChild("suggestion");
                if (elm != null && elm.FirstChild is XmlText)
                {
                    Suggestion = strip(elm.InnerText);
                }
            }
        }

        Dictionary<string, ErrorFormattingInfo> m_formattings = new Dictionary<string, ErrorFormattingInfo>();
        private string m_loadError = string.Empty;

        public ErrorDefinitionFile()
        {
            try
            {
                string doc = readResource("errorMessages.xml");
                // A missing resource yields an empty string, so the table simply stays empty.
                if (doc.Length == 0) return;

                XmlDocument xml = new XmlDocument();
                xml.LoadXml(doc);
                loadErrorMessages(xml);
            }
            catch (Exception e)
            {
                // Any parse failure is caught, and the table keeps whatever entries were added
                // before the error.
                m_loadError = e.Message;
            }
        }

        private void loadErrorMessages(XmlDocument doc)
        {
            XmlNode rootElm = doc.FindChild("root");
            if (rootElm == null) return;

            foreach (XmlElement node in rootElm.Elements("errorMessage"))
            {
                var info = new ErrorFormattingInfo(node);
                // The indexer overwrites, so when an errorCode appears twice the later element
                // wins.
                m_formattings[info.Key] = info;
            }
        }

        private string readResource(string resourceName)
        {
            // embedded as resource..
            var thisAssembly = Assembly.GetAssembly(typeof(ErrorDefinitionFile));
            // The manifest name is the fixed namespace prefix plus the file name. If no resource
            // has that name, the stream is null and an empty string is returned.
            string resFile = "Ixlevik.PelleNor.ClientProxy.resources." + resourceName;
            using (var stream = thisAssembly.GetManifestResourceStream(resFile))
            {
                if (stream == null) return string.Empty;
                using (StreamReader rd = new StreamReader(stream))
                {
                    return rd.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// Format message / suggestion by replacing parameters
        /// </summary>
        /// <param name="licerror"></param>
        /// <returns></returns>
        public Interfaces.FormattedServerError Format(ServerError licerror)
        {
            ErrorFormattingInfo formatinfo = FindErrorInfo(licerror);
            Interfaces.FormattedServerError result = new Interfaces.FormattedServerError();
            if (formatinfo == null)
            {
                HandleMissingDefInfo(licerror, ref result);
                return result;
            }
            FormatMessage(licerror, formatinfo, ref result);
            return result;
        }

        private ErrorFormattingInfo FindErrorInfo(ServerError licerror)
        {
            ErrorFormattingInfo formatinfo;
            // Both sides are lowercased, so the lookup matches the errorCode attribute regardless
            // of case.
            string key = licerror.Error.ToString().ToLower();
            if (m_formattings.TryGetValue(key, out formatinfo))
            {
                return formatinfo;
            }
            return null;
        }

        private void HandleMissingDefInfo(ServerError licerror,
            ref Interfaces.FormattedServerError result)
        {
            result = new Interfaces.FormattedServerError();
            // Only Message is set here; Suggestions keeps its default.
            result.Message = string.Format("Formatting info is missing for '{0}'", licerror.Error);
        }

        /// <summary>
        /// The replacement is plain text, applied in GetKeys order. A value that contains a later
        /// key is replaced again. A null Message or Suggestion gives an empty result. Example:
        /// "Seat {n} in use" with key "{n}" = "3" becomes "Seat 3 in use".
        /// </summary>
        private void FormatMessage(ServerError licerror, 
            ErrorFormattingInfo formatinfo, ref Interfaces.FormattedServerError result)
        {
            result = new Interfaces.FormattedServerError();

            StringBuilder text = new StringBuilder(formatinfo.Message);
            foreach (string key in licerror.GetKeys())
            {
                text.Replace(key, licerror.GetValue(key));
            }
            result.Message = text.ToString();

            text = new StringBuilder(formatinfo.Suggestion);
            foreach (string key in licerror.GetKeys())
            {
                text.Replace(key, licerror.GetValue(key));
            }
            result.Suggestions = text.ToString();
        }
    }
    #endregion ErrorDefinitionFile

    #region XmlExtentions
    /// <summary>
    /// These helpers search only direct children and compare names without regard to case.
    /// </summary>
    internal static class XmlExtensions
    {
        public static IEnumerable<XmlElement> Elements(this XmlNode node)
        {
            foreach (XmlNode elm in node.ChildNodes)
            {
                if (elm is XmlElement)
                {
                    yield return (XmlElement)elm;
                }
            }
        }
        public static IEnumerable<XmlElement> Elements(this XmlNode node, string name)
        {
            foreach (XmlNode elm in node.ChildNodes)
            {
                if (elm is XmlElement && String.Compare(elm.Name, name, true) == 0)
                {
                    yield return (XmlElement)elm;
                }
            }
        }

        /// <summary>
        /// Returns the first matching child element, or null if there is none.
        /// </summary>
        public static XmlElement FindChild(this XmlNode node, string name)
        {
            foreach (XmlNode elm in node.ChildNodes)
            {
                if (elm is XmlElement && String.Compare(elm.Name, name, true) == 0)
                {
                    return (XmlElement)elm;
                }
            }
            return null;
        }
    }
    #endregion XmlExtentions
}

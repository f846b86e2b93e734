/*
 * Adapts a System.Xml XmlWriter to the MVXmlWriter interface by passing each call unchanged to the
 * wrapped writer.
 */
using System.Xml;

namespace MultiValue.XmlInternals
{
    public class MVXmlWriterAdapter : MVXmlWriter
    {
        /// <summary>
        /// Stored without a null check, and never flushed or closed here, so the caller keeps
        /// ownership of the writer.
        /// </summary>
        private XmlWriter m_xw;

        public MVXmlWriterAdapter(XmlWriter xw)
        {
            this.m_xw = xw;
        }

        public void WriteStartElement(string tagName)
        {
            this.m_xw.WriteStartElement(tagName);
        }

        public void WriteAttributeString(string name, string value)
        {
            this.m_xw.WriteAttributeString(name, value);
        }

        public void WriteElementString(string tagName, string value)
        {
            this.m_xw.WriteElementString(tagName, value);
        }

        public void WriteEndElement()
        {
            this.m_xw.WriteEndElement();
        }

        public void WriteString(string text)
        {
            this.m_xw.WriteString(text);
        }
    }

}

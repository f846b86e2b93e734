/*
 * Wraps one XML element for forward-only reading from a shared XmlReader. The constructor captures
 * name, depth and attributes while the reader sits on the start tag. ChildElements and InnerText
 * then advance that same reader and stop at this element's end tag, and Dispose skips whatever
 * content is left. Child wrappers share the reader too, so a parent resumes wherever a child left
 * off and ignores nodes deeper than its own children.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Ixlevik.RpFramework.Communication
{
    public class XmlFrwElement : IDisposable
    {
        readonly public string Name;
        readonly public int Depth;
        private Dictionary<string, string> m_attributes;
        private bool m_finished;
        private string m_innerText;
        private readonly XmlReader m_reader;

        public XmlFrwElement(XmlReader reader)
        {
            reader.MoveToContent();
            if (!reader.IsStartElement())
            {
                throw new ArgumentException("XmlReader must be positioned to start element");
            }

            m_reader = reader;
            Name = m_reader.Name;
            Depth = m_reader.Depth;
            // An empty tag has no content, so marking it finished keeps Read from advancing past
            // it.
            m_finished = m_reader.IsEmptyElement;

            //extract attributes
            if (m_reader.MoveToFirstAttribute())
            {
                m_attributes = new Dictionary<string, string>();
                do
                {
                    m_attributes[m_reader.Name] = m_reader.Value;
                } while (m_reader.MoveToNextAttribute());
                // Returning to the element node lets the next Read step into the content rather
                // than continue from an attribute.
                m_reader.MoveToElement();
            }
        }

        /// <summary>
        /// Only useful before ChildElements, InnerText or Dispose have moved the shared reader off
        /// this element's start tag.
        /// </summary>
        public XmlReader GetSubtreeReader()
        {
            return m_reader.ReadSubtree();
        }

        public string GetAttribute(string attrName)
        {
            string value = string.Empty;
            if (m_attributes != null)
            {
                // TryGetValue leaves value null on a miss, so the fallback below turns a missing
                // attribute, or an element with no attributes, into the empty string.
                m_attributes.TryGetValue(attrName, out value);
            }
            return value ?? string.Empty;
        }

        public override string ToString()
        {
            return Name;
        }

        public IEnumerable<XmlFrwElement> ChildElements
        {
            get
            {
                // Text directly inside the element is recorded along the way, so InnerText still
                // has it after enumeration has consumed the content.
                while (Read())
                {
                    if (m_reader.Depth == Depth + 1)
                    {
                        if (m_reader.IsStartElement())
                        {
                            yield return new XmlFrwElement(m_reader);
                        }
                        else if (m_reader.NodeType == XmlNodeType.Text && m_innerText == null)
                        {
                            //the inner text might not be parsed
                            m_innerText = m_reader.Value;
                        }
                    }
                }
            }
        }

        public string InnerText
        {
            get
            {
                // This advances the shared reader, so any child element it passes over is no
                // longer yielded by ChildElements afterwards.
                if (m_innerText == null) 
                {
                    //try to get the inner text
                    while (Read())
                    {
                        if (m_reader.Depth == Depth + 1 && m_reader.NodeType == XmlNodeType.Text)
                        {
                            m_innerText = m_reader.Value;
                            break;
                        }
                    }
                    if (m_innerText == null)
                    {
                        //it doesn't seem to have inner text
                        m_innerText = string.Empty;
                    }
                }
                return m_innerText;
            }
        }

        private bool Read()
        {
            if (m_finished || m_reader.EOF || m_reader.Depth < Depth ||
                (m_reader.NodeType == XmlNodeType.EndElement && m_reader.Depth == Depth))
            {
                //we have reaced the end of this element
                m_finished = true;
                return false;
            }

            // Returns true even when this read lands on the element's own end tag; m_finished then
            // makes the next call return false.
            m_reader.Read();
            //check for empty tag
            m_finished = m_reader.NodeType == XmlNodeType.EndElement && m_reader.Depth <= Depth;
            return true;
        }

        public void Dispose()
        {
            while (Read())
            {
            }
        }
    }
}

using System;
using System.Collections;
using System.Xml;

/* Adapts an XmlReader to act like an MVXmlReader.
*/

namespace MultiValue.XmlInternals
{
    public class MVXmlReaderAdapter : MVXmlReader
    {
        private XmlReader m_xr;
        private int m_brokenDepth;
        private ChildLocation m_childLoc;
        //m_didRead should be true iff a successful read has been done since
        // the beginning of the current ReadForText(), ChildrenNext(),
        // ChildrenStart(), or constructor.
        private bool m_didRead;

        public MVXmlReaderAdapter(XmlReader xr)
        {
            this.m_xr = xr;
            m_brokenDepth = 0;
            m_didRead = false;
            m_childLoc = ChildLocation.kInside;

            // Not correctly moving onto first node leads to instability
            if (m_xr.NodeType == XmlNodeType.None) { m_xr.Read(); }
            // The document must begin with an element; anything else throws here, so every other
            // method can assume it starts on an element.
            if (m_xr.MoveToContent() != XmlNodeType.Element)
            {
                throw new System.Exception("invalid xml passed to MVXmlReaderAdapter");
            }
        }

        // Reads the first text/element/endelement node on or after the current one.
        private void ReadForText()
        {
            while (m_xr.Read())
            {
                m_didRead = true;
                XmlNodeType t = m_xr.MoveToContent();
                if (t == XmlNodeType.Element |
                        t == XmlNodeType.EndElement |
                        t == XmlNodeType.None |
                        t == XmlNodeType.Text)
                { return; }
            }
            //No break point because this happens when the document ends. Read will return False anyway.
        }

        // Like ReadForText, except that Text is not a stopping point.
        private void ReadForChild()
        {
            while (m_xr.Read())
            {
                m_didRead = true;
                XmlNodeType t = m_xr.MoveToContent();
                if (t == XmlNodeType.Element |
                        t == XmlNodeType.EndElement |
                        t == XmlNodeType.None)
                { return; }
            }
        }

        // Advances to after the end of the current element. Must have called
        // ReadForText()/ReadForChild()/Read() first.
        private void ReadForEnd()
        {
            // Counts the remaining enter/exit tags. Will eventually count
            // to zero when we've left the tag we entered.
            // Empty elements do not count, because they are the equivalent
            // of an elements with no inner text nor child-elements, and thus
            // don't appear to have ended. (They just appear to be text though)
            int depth = 1;

            while (depth > 0)
            {
                m_xr.Read();
                XmlNodeType t = m_xr.MoveToContent();

                // Empty elements have no inner text/elements and thus do not appear to "enter" nor "exit"
                if (t == XmlNodeType.Element & !m_xr.IsEmptyElement) { depth++; }
                else if (t == XmlNodeType.EndElement) { depth--; }
                else if (t == XmlNodeType.None) { return; } // Reached end of the document
            }
        }

        /* MVXmlReader adapted methods */

        public string GetAttribute(string name)
        {
            //returns null if there is no attribute
            return m_xr.GetAttribute(name);
        }

        public Hashtable GetAttributes()
        {
            Hashtable r = new Hashtable();

            // Returns all the attributes of this element; the table is empty if there are none
            if (m_xr.MoveToFirstAttribute())
            {
                do
                {
                    // Hashtable.Add throws if the same name appears twice; attribute names are
                    // unique in well-formed XML.
                    r.Add(m_xr.Name, m_xr.Value);
                } while (m_xr.MoveToNextAttribute());

                // Returns the reader from the last attribute to the element so that later NodeType
                // and IsEmptyElement checks see the element.
                m_xr.MoveToElement();
            }

            return r;
        }

        //Returns the tag name if on an element, null if not on an element
        public string GetTagName()
        {
            if (m_xr.NodeType != XmlNodeType.Element) { return null; } 
            return m_xr.Name;
        }

        //Returns the text of the current node or the nearest text within.
        //Returns null if there is no inner text.
        //Leaves us on the last node read of the text.
        public string GetText()
        {
            if (m_xr.NodeType == XmlNodeType.Text)
            {
                //On a text element already
                return m_xr.Value;
            }
            else
            {
                // After a read the reader has moved on from the element, so a non-text node means
                // the element has no leading text; reading further would run into its children or
                // siblings.
                if (m_didRead) { return null; }
                if (m_brokenDepth > 0) { return null; }
                //Empty elements have no text
                if (m_xr.IsEmptyElement) { return null; }

                // Steps to the next text, element or end node, then recurses once; since m_didRead
                // is now true, the recursion stops at the first non-text node.
                ReadForText();
                return GetText();
            }
        }

        // Enters the children of the current element IFF it has some.
        // Otherwise refuses to enter the children.
        public void ChildrenStart()
        {
            // The broken depth is solely for error-recovery
            if (m_brokenDepth > 0) { m_brokenDepth++; return; }
            // If we haven't been reading recently, empty elements act and look like empty text - do NOT enter them
            if (!m_didRead)
            {
                if (m_xr.IsEmptyElement)
                {
                    // An empty element is treated as having no children; the raised depth makes
                    // ChildrenNext return false and the matching ChildrenEnd undo it.
                    m_brokenDepth++;
                    return;

                }
                ReadForChild();
            }

            
            while (true)
            {
                if (m_xr.NodeType == XmlNodeType.Element)
                {
                    //We're inside the child

                    //Our state belongs to the child. We're done climbing in.
                    m_didRead = false;
                    m_childLoc = ChildLocation.kFirst;
                    return;

                }
                else if (m_xr.NodeType == XmlNodeType.EndElement)
                {
                    //Inside the parent, but it has no suitable children
                    m_childLoc = ChildLocation.kAfterEnd;
                    return;
                }
                else if (m_xr.NodeType == XmlNodeType.None)
                {
                    //This element didn't look empty but is empty - error recovery
                    m_brokenDepth = 100;
                    return;
                }
                else
                {
                    m_xr.Read();
                    m_xr.MoveToContent();
                }
            }
        }

        // Returns true iff there is another sibling element.
        // Does NOT re-enter the parent if the children run out.
        // Moves to on the sibling if there is one.
        // Do not call this until you've called ChildrenStart() at least once.
        // Once you have recieved false, do not call this until you've called
        //   ChildrenStart() again.
        public bool ChildrenNext()
        {
            // If the State machine is not in a valid state and there
            // is extra depth left over from error-recovery, then the child does
            // not exist.
            if (m_brokenDepth > 0) { return false; }
            // A child is pre-ordained to exist when ChildrenStart succeeds
            if (m_childLoc == ChildLocation.kFirst)
            {
                m_childLoc = ChildLocation.kInside;
                return true;
            }

            // When a child is pre-ordained to not exist there is no point
            // trying to find it
            if (m_childLoc == ChildLocation.kAfterEnd) { return false; }

            if (!m_didRead)
            {
                while (true)
                {

                    // Skip moves past the whole current child, including its descendants, so only
                    // siblings are visited.
                    m_xr.Skip();
                    XmlNodeType t = m_xr.MoveToContent();

                    if (t == XmlNodeType.Element)
                    {
                        return true;

                    }
                    else if (t == XmlNodeType.EndElement)
                    {
                        //At the end of the parent
                        m_childLoc = ChildLocation.kAfterEnd;

                        // Marking a read here makes a later ChildrenNext take the read branch,
                        // which sees the parent's EndElement and keeps returning false without
                        // skipping past the parent.
                        m_didRead = true;

                        return false;
                    }
                    else if (t == XmlNodeType.None) { break; } //State machine is broken
                    else if (m_xr.ReadState == ReadState.Error) { break; } //The xmlreader is broken
                }

                //Skipping failed; treat the rest as broken
                m_brokenDepth = 100;
                return false;
            }
            else
            {
                //Reading has been done inside the current child; move past it and continue.
                while (true)
                {
                    if (m_xr.NodeType == XmlNodeType.Element)
                    {
                        // The first call finishes the element just read into (an empty element needs
                        // no finishing); the second finishes the child that contained it, leaving the
                        // reader on that child's end.
                        if (!m_xr.IsEmptyElement) { ReadForEnd(); }
                        ReadForEnd();

                        m_didRead = false;
                        // The reader now sits on the next sibling or the parent's end, with
                        // m_didRead cleared, so the non-read branch decides which.
                        return ChildrenNext();
                    }
                    else if (m_xr.NodeType == XmlNodeType.EndElement)
                    {
                        m_didRead = false;
                        return ChildrenNext();
                    }
                    else if (m_xr.NodeType == XmlNodeType.None)
                    {
                        m_brokenDepth = 100;
                        return false;
                    }
                    else
                    {
                        m_xr.Read();
                        m_xr.MoveToContent();
                    }
                }
            }
        }

        // Returns to the parent element from the current element.
        // The current element must be a children located by ChildrenStart
        // and/or ChildrenNext.
        public void ChildrenEnd()
        {
            if (m_brokenDepth > 0) { m_brokenDepth--; return; }
            //Move to the end of the siblings
            while(ChildrenNext()) { }

            // The state machine is about to not matter; Put it back in a
            // good/default state.
            m_didRead = false;
            m_childLoc = ChildLocation.kInside;
        }

        private enum ChildLocation
        {
            kFirst,
            kInside,
            kAfterEnd
        }
    }
}

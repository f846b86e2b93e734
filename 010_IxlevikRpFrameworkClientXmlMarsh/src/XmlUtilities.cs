/*
 * Provides helpers that walk an element's siblings or children to find elements by name, and a
 * parser for long integers with a fallback value.
 */
using System.Xml;

namespace Ixlevik.RpFramework.Client.XmlMarshaller
{
	public class XmlUtilities
	{
		/// <summary>
		/// Returns the first child element whose qualified Name (including any prefix) matches, or
		/// the first child element of any name when i_name is null. Returns null if there is none.
		/// </summary>
		public static XmlElement GetChildElement(XmlElement i_parent, string i_name)
		{
			XmlElement res = null;
			for (XmlNode child = i_parent.FirstChild; child != null; child = child.NextSibling)
			{
				if (child is XmlElement)
				{
					XmlElement ch = (XmlElement)child;
					if ((i_name == null) || (ch.Name == i_name))
					{
						res = ch;
						break;
					}
				}
			}
			return res;
		}

		/// <summary>
		/// Scans only the siblings after i_element, so calling it repeatedly visits each matching
		/// element once, in document order. A null start returns null.
		/// </summary>
		public static XmlElement GetNextElement(XmlElement i_element, string i_name)
		{
			XmlElement res = null;
			if (i_element != null)
			{
				for (XmlNode child = i_element.NextSibling; child != null; child = child.NextSibling)
				{
					if (child is XmlElement)
					{
						XmlElement ch = (XmlElement)child;
						if ((i_name == null) || (ch.Name == i_name))
						{
							res = ch;
							break;
						}
					}
				}
			}
			return res;
		}


		/// <summary>
		/// Null, empty or non-numeric text returns i_def. For example, a missing attribute read as
		/// "" with a default of -1 gives -1.
		/// </summary>
		public static long ParseLong(string i_str, long i_def)
		{
			long res;
			if (!long.TryParse(i_str, out res))
			{
                res = i_def;
			}
			return res;
		}
	}
}

/*
 * Keeps a process-wide catalog of messages keyed by id, filled from the XML manifest resources of
 * assemblies passed to AddMessages. parse reads the status children of each resource's root and
 * registers one Message per status with a non-empty id; a later entry with the same id replaces an
 * earlier one. Get falls back to a Message that uses the id for all three fields. FormatMessage
 * turns %n% placeholders in the text into String.Format slots before formatting.
 */
using System;
using System.IO;
using System.Collections;
using System.Reflection;
using System.Xml;

namespace Ixlevik.RpFramework.Server.Core
{
public class Messages
{
	public class Message
	{
		public readonly string Id;
		public readonly string Text;
		public readonly string Description;

		internal Message(string i_id, string i_text, string i_desc)
		{
			Id = i_id;
			Text = i_text;
			Description = i_desc;
		}
	};
	private static Hashtable ms_messages = Hashtable.Synchronized(new Hashtable());

	#region Public API
	public static void AddMessages(Assembly i_assemly)
	{
		string[] names = i_assemly.GetManifestResourceNames();
		foreach(string name in names)
		{
			// Only resources whose name ends in .xml are read, and the comparison is
			// case-sensitive.
			if(name.EndsWith(".xml"))
			{
				parse(i_assemly, name);
			}
		}
	}

	public static Message Get(string i_id)
	{
		Message msg = ms_messages[i_id] as Message;
		if(msg == null)
		{
			msg = new Message(i_id, i_id, i_id);
		}
		return msg;
	}

	public static string FormatMessage(string i_id, params object [] i_args)
	{
		string result = Get(i_id).Text;
		if(i_args != null)
		{
			// Placeholders are one-based. With two arguments, "%1% of %2%" becomes "{0} of {1}",
			// and formatting with 3 and 5 gives "3 of 5".
			for(int i = 0; i < i_args.GetLength(0); i++)
			{
				string target = "%" + (i + 1).ToString() + "%";
				string subst = "{" + i.ToString() + "}";
				result = result.Replace(target, subst);
			}
			try
			{
				result = String.Format(result, i_args);
			}
			catch(Exception e)
			{
				// A text that String.Format rejects, such as one with a stray brace, yields this
				// error string with the exception appended instead of throwing.
				result = "aptixia.MessageCatalogError: Error referencing or formatting message: " + result;
				result += "\n";
				result += e.ToString();
			}
		}
		return result;
	}
	#endregion

	#region Private
	const string kXmlStatus = "status";
	const string kXmlId = "id_string";
	const string kXmlText = "text";
	const string kXmlDescription = "description";

	private static void parse(Assembly i_assemly, string i_resource)
	{
		Stream stream = null;
		try
		{
			stream = i_assemly.GetManifestResourceStream(i_resource);
			XmlDocument doc = new XmlDocument();
			// With no resolver, no external resources are fetched while loading the document.
			doc.XmlResolver = null;
			doc.Load(stream);

			if(doc.DocumentElement != null)
			{
				foreach(XmlNode child in doc.DocumentElement.ChildNodes)
				{
					if(child is XmlElement)
					{
						XmlElement element = child as XmlElement;
						if(element.Name == kXmlStatus)
						{
							//Iterate elements in status

							//Parse <id_string>, <text> and <description>
							string id = String.Empty, text = String.Empty, desc = String.Empty;
							foreach(XmlNode child2 in element.ChildNodes)
							{
								if(child2 is XmlElement)
								{
									XmlElement element2 = child2 as XmlElement;
									switch(element2.Name)
									{
										case kXmlId:
											id = element2.InnerText.Trim();
											break;
										case kXmlText:
											text = element2.InnerText.Trim();
											break;
										case kXmlDescription:
											desc = element2.InnerText.Trim();
											break;
									}
								}
							}

							//Register entry
							if(id.Length > 0)
							{
								ms_messages[id] = new Message(id, text, desc);
							}
						}
					}
				}
			}
		}
		catch(Exception e)
		{
			// A malformed resource is logged and skipped; entries registered before the error stay
			// in the catalog.
			Log.Error(e);
		}
		finally
		{
			if(stream != null)
			{
				stream.Close();
			}
		}
	}
	#endregion
}
}

namespace Ixlevik.RpFramework.Metaschema
{
	/// <summary>
	/// Constants used for serializing and deserializing RPF packets.
	/// </summary>
	public class XmlConstants
	{
		// tags
		/// <summary>XML tag that represents an object request.</summary>
		public const string kTagObjectRequest = "object-request";
		/// <summary>XML tag that represents an event subscription.</summary>
		public const string kTagEventRequest = "event-request";
		/// <summary>XML tag that represents an event unsubscription.</summary>
		public const string kTagEventCancel = "event-cancellation";

		/// <summary>XML tag that represents a method call request.</summary>
		public const string kTagMethod = "method";
		/// <summary>XML tag that represents a subscribed-event notification.</summary>
		public const string kTagEvent = "event";
		/// <summary>XML tag that represents a method call argument.</summary>
		public const string kTagArgument = "argument";
		/// <summary>XML tag that represents a method call return value.</summary>
		public const string kTagRetValue = "retval";
		/// <summary>XML tag that represents an event count.</summary>
		public const string kTagEventPrelim = "event-preliminary-resp";
		/// <summary>XML tag that represents an event/object failure (not an exception).</summary>
		public const string kTagEventFailure = "event-failure";
		/// <summary>Generic XML tag that represents a status or error code.</summary>
		public const string kTagIxlevikStatus = "ixlevik-status";
		/// <summary>XML tag that describes the formal ID of an object or event.</summary>
		public const string kTagID = "id";
		/// <summary>Generic XML tag that represents descriptive text.</summary>
		public const string kTagText = "text";
		/// <summary>Generic XML tag that represents a dump of a .NET exception.</summary>
		public const string kTagTrace = "trace";

		/// <summary>XML tag that represents a response to an object request.</summary>
		public const string kTagObjectResponse = "object-response";
		/// <summary>XML tag that represents a response to an event unsubscription.</summary>
		public const string kTagEventResponse = "event-response";
		/// <summary>XML tag that represents a response to a non-existent object request.</summary>
		public const string kTagObjectFailure = "object-failure";

		/// <summary>XML tag that represents an item within an OrderedDictionary.</summary>
		public const string kTagItem = "item";
		/// <summary>XML tag that represents a member variable of an object.</summary>
		public const string kTagMember = "member";

		/// <summary> XML tag that represents traffic simulation-related data//datagram header.</summary>
		public const string kTagRpf = "rpf";
		/// <summary> hex format in which the member data is serialized and then passed over the wire </summary>
		public const string kTagHexFormat = "hex";

		// attribute names
		/// <summary>XML attribute which specifies the XML Schema instance type of a node's value.</summary>
		public const string kAttrActualType = "actualType";
		/// <summary>XML attribute that will be repeated throughout a given packet, preceding sub-objects/packet, and every object response and failure packet.</summary>
		public const string kAttrRequestId = "request-id";
		/// <summary>XML attribute that represents a resolvable address of an object.</summary>
		public const string kAttrAddress = "address";
		/// <summary>XML attribute that represents the type of object.</summary>
		public const string kAttrType = "type";
		/// <summary>XML attribute that specifies the version number of an object or event.</summary>
		public const string kAttrVersion = "version";
		/// <summary>XML attribute that describes whether current users is a 'Driver' or 'Monitor'.</summary>
		public const string kAttrDirection = "direction";
		/// <summary>XML attribute that represents the name of an item within an OrderedDictionary.</summary>
		public const string kAttrName = "name";
		/// <summary>XML attribute that represents object unique ID of object.</summary>
		public const string kAttrObjId = "objectid";

		// value identifiers
		/// <summary>Identifies the value of an XML node as a TypedString.</summary>
		public const string kDataTS = "ts/";

		// special values
		/// <summary>Special event name that represents an event unsubscription.</summary>
		public const string kDataCancel = "Valdelin.Cancel";

		/// <summary>
		/// These are const fields, so C# copies their values into every assembly that uses them.
		/// After changing a value, rebuild all referencing assemblies or they keep the old string.
		/// The names are PascalCase, unlike the hyphenated lower-case tag and attribute names
		/// above. String comparison in .NET is case-sensitive by default, so "int" would not match
		/// "Int".
		/// </summary>
		public const string kDataTypeInt = "Int";
		public const string kDataTypeEnum = "Enum";
		public const string kDataTypeString = "String";
		public const string kDataTypeBool = "Bool";
		public const string kDataTypeDouble = "Double";

		/// <summary>
		/// Each list name is its scalar name plus "List": Int gives IntList, String gives
		/// StringList, Double gives DoubleList. Enum and Bool have no list form here.
		/// </summary>
		public const string kDataTypeIntList = "IntList";
		public const string kDataTypeStringList = "StringList";
		public const string kDataTypeDoubleList = "DoubleList";
		/// <summary>
		/// Shares the List spelling but pairs with no scalar name above.
		/// </summary>
		public const string kDataTypeListNode = "ListNode";

		/// <summary>
		/// The only data-type name in lower case and not built from a scalar name, so it cannot be
		/// formed by adding a suffix to another name.
		/// </summary>
		public const string kDataTypeMultiValue = "mvsequence";
	}
}

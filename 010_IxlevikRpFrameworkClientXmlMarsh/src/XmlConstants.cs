/*
 * Holds the element and attribute names of the XML message format, together with a set of
 * data-type and marker strings, as string constants shared by the marshaller's readers and
 * writers.
 */
using System;

namespace Ixlevik.RpFramework.Client.XmlMarshaller
{
	class XmlConstants
	{
		public const string kTagObjectRequest = "object-request";
		public const string kTagEventRequest = "event-request";
		public const string kTagEventCancel = "event-cancellation";
		public const string kTagMethod = "method";
		public const string kTagEvent = "event";
		public const string kTagArgument = "argument";
		public const string kTagRetValue = "retval";
		public const string kTagEventPrelim = "event-preliminary-resp";
		public const string kTagEventFailure = "event-failure";
		public const string kTagIxlevikStatus = "ixlevik-status";
		public const string kTagID = "id";
		public const string kTagText = "text";
		public const string kTagTrace = "trace";

		public const string kTagObjectResponse = "object-response";
		public const string kTagEventResponse = "event-response";
		public const string kTagObjectFailure = "object-failure";

		/// <summary>
		/// Lists write each element as an item element, and general objects write each property as
		/// a member element. The readers look for exactly these names.
		/// </summary>
		public const string kTagItem = "item";
		public const string kTagMember = "member";

		public const string kTagRpf = "rpf";
		/// <summary>
		/// Despite the tag prefix, this is used as an attribute name: its presence on a byte
		/// element marks hex text instead of base64.
		/// </summary>
		public const string kTagHexFormat = "hex";
		public const string kAttrRequestId = "request-id";
		public const string kAttrAddress = "address";
		public const string kAttrType = "type";
		/// <summary>
		/// Read only for remote object references, where it overrides the declared type with the
		/// sender's concrete type.
		/// </summary>
		public const string kAttrActualType = "actualType";
		public const string kAttrVersion = "version";
		public const string kAttrDirection = "direction";
		public const string kAttrName = "name";
		public const string kAttrObjId = "objectid";

		public const string kDataTS = "ts/";
		public const string kDataCancel = "Valdelin.Cancel";
		public const string kDataTypeInt = "Int";
		public const string kDataTypeString = "String";
		public const string kDataTypeBool = "Bool";
		public const string kDataTypeDouble = "Double";
		public const string kDataTypeIntList = "IntList";
		public const string kDataTypeStringList = "StringList";
		public const string kDataTypeDoubleList = "DoubleList";
		public const string kDataTypeListNode = "ListNode";
	}
}

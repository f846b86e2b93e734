/*
 * Declares the public contracts of MultiValue: the value type, value sequences, the sequence
 * enumerator and the XML reader and writer, along with internal container and filter interfaces.
 * MVValue is the element type, with arithmetic, comparison, formatting and hashing; its
 * width-sensitive operations take a bit count. MVValueSequence pairs a value with a string id at
 * each index. It offers range queries by start and count, and transformations that return an
 * MVValueSequence, some driven by the remap and conversion delegates. Sequences and containers
 * write themselves out through MVXmlWriter.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace MultiValue
{
    /// <summary>
    /// Each member has an explicit number, running without gaps from 0 to 21, so reordering the
    /// declarations would not change any member's integer value. A format is chosen per call to
    /// MVValue.Format, MVValue.Serialize and MVValueSequence.ToString.
    /// </summary>
    public enum MVValueFormat
    {
        kIPv4 = 0,
        kIPv6 = 1,
        kMAC = 2,
        kMACVLAN = 3,
        kDecimal = 4,
        kHex = 5,
        kATM = 6,
        kMACSiteId = 7,
        kMACVLANSiteId = 8,
        kDebug = 9,
        kFCID = 10,
        kUnknown = 11,
        kHex8WithSpaces = 12,
        kBool = 13,
        kString = 14,
        kFloat = 15,
        kFloatEng = 16,
        kHex8WithColons = 17,
        kMACMAC = 18,
        kDecimalFixed2 = 19,
        kVarLenHex = 20,
        kDecimalSigned8 = 21
    }

    /// <summary>
    /// Reported for each value by MVValue.GetValueType. kNormal is 0, which is also the enum's
    /// default value.
    /// </summary>
    public enum MVValueType
    {
        kNormal = 0,
        kRemovePacket = 1,
        kRemoveProtocol = 2,
        kReserveSlot = 3,
        kNotApplicable = 4
    }

    /// <summary>
    /// Every Add overload returns a container, so additions can be chained. Get takes a traffic id
    /// and yields an MVArray, and SetCapacity takes a UInt64.
    /// </summary>
    internal interface MVArrayBuilderValueContainer
    {
        MVArray Get(string m_trafficId);
        UInt64 GetCount();
        MVValue GetValue(UInt64 index);
        MVArrayBuilderValueContainer Add(UInt32 val);
        MVArrayBuilderValueContainer Add(UInt64 val);
        MVArrayBuilderValueContainer Add(bool val);
        MVArrayBuilderValueContainer Add(uint128 val);

        MVArrayBuilderValueContainer Add(MVValue val);
        MVArrayBuilderValueContainer Add(MVArray vals);
        void SetCapacity(UInt64 newCapacity);
    }

    /// <summary>
    /// Range members address elements by a UInt64 start and count, while Trim, Add, Multiply and
    /// Negate take an int length. GetCountBeforeValueRange, GetCountInValueRange and RangeEquals
    /// return bool and deliver their answer through an out parameter. The MVValueSequence methods
    /// of the same names return the count or the equality directly.
    /// </summary>
    internal interface MVArrayValueContainer
    {
        MVArrayValueContainer Trim(int length);
        UInt64 GetCount();
        MVValue GetValue(UInt64 index);
        MVArrayValueContainer Limit(UInt64 start, UInt64 count);
        MVArrayValueContainer Limit(UInt64 start, UInt64 count, UInt64 stride);
        UInt64 GetCountBeforeNextMVType(UInt64 start);
        void GetMinMaxValue(UInt64 start, UInt64 count, out MVValue min, out MVValue max);
        int GetLowBitOfVariance(UInt64 start, UInt64 count);
        MVArrayValueContainer Add(MVValue amount, int length);
        MVArrayValueContainer Multiply(UInt64 amount, int length);
        bool IsConst();
        bool IsNondecreasing(UInt64 start, UInt64 count);
        MVValueSequence CreateSortedIndex(UInt64 start, UInt64 count);
        MVValueSequence CreateSortedIndexWithDupStatus(UInt64 start, UInt64 count, out MVValueSequence dupStatus);
        MVArrayValueContainer ReverseOrder();
        MVArrayValueContainer Negate(int length);
        IEnumerable<MVValue> GetEnum();
        IEnumerable<MVValue> GetEnum(UInt64 start);
        bool GetCountBeforeValueRange(UInt64 start, MVValue low, MVValue high, out UInt64 count);
        bool GetCountInValueRange(UInt64 start, MVValue low, MVValue high, out UInt64 count);
        bool RangeEquals(UInt64 myStart, MVArrayValueContainer other, UInt64 otherStart, UInt64 count, out bool isEqual);
        bool GenerateXML(MVXmlWriter xw, MVConfig cfg);
    }

    /// <summary>
    /// Receives whole sequences through Add, with Flush as a separate call; ValueFilter below does
    /// the same per value, together with that value's traffic id.
    /// </summary>
    internal interface SequenceFilter
    {
        void Add(MVValueSequence seq);
        void Flush();
    }

    public enum MVValueBinaryFormat
    {
        /// <summary>
        /// This is the only member, and as the first it is 0, the enum's default value.
        /// </summary>
        kBigEndian
    }

    /// <summary>
    /// Ordering and equality come three ways: CompareTo from IComparable, Equals from IEquatable,
    /// and LessThan.
    /// </summary>
    public interface MVValue : IComparable<MVValue>, IEquatable<MVValue>
    {
        /// <summary>
        /// Arithmetic takes the bit width as its last argument. Multiply scales by a plain UInt64,
        /// while MultiplySame and DivideSame take another MVValue; Divide instead returns a UInt64.
        /// </summary>
        MVValue Add(MVValue other, int bits);
        MVValue Subtract(MVValue other, int bits);
        MVValue Multiply(UInt64 other, int bits);
        MVValue MultiplySame(MVValue other, int bits);
        /// <summary>
        /// A query that callers can make before calling Divide or DivideSame.
        /// </summary>
        bool SupportsDivision();
        UInt64 Divide(MVValue other);
        MVValue DivideSame(MVValue other);
        // Bitwise And and XOR operations.
        MVValue And(MVValue other);
        MVValue XOR(MVValue other);

        bool LessThan(MVValue other);

        string Format(MVValueFormat format);
        string Serialize(MVValueFormat format);

        MVValueType GetValueType();

        bool IsZero();

        /// <summary>
        /// One overload takes no width, and the other takes an explicit bit count.
        /// </summary>
        byte[] FormatBinary(MVValueBinaryFormat format);
        byte[] FormatBinary(MVValueBinaryFormat format, int bits);
        int GetLowBit();
        int GetHighBit();
        MVValue GetZero();
        MVValue GetOne();
        MVValue TrimToBits(int bits);
        MVValue Negate(int bits);
        MVValue Invert(int bits);
        MVValue GetMax(int bits);
        MVValue Shift(int bitsToShiftLeft, int bits);

        /// <summary>
        /// Declared as a uint, apart from the GetHashCode every type inherits from object.
        /// </summary>
        uint GetStableHash();
    }

    /// <summary>
    /// Values and string ids are read by index. GetSubsetEnumerator walks a start and count range
    /// and yields both, through Current and TrafficId.
    /// </summary>
    public interface MVValueSequence
    {
        // Returns the value at a normalized location against the traffic stream's length.
        MVValue GetValue(UInt64 index);
        // Returns the ID at a normalized location against the traffic stream's length.
        string GetId(UInt64 index);
        // Returns the length of the traffic stream.
        UInt64 GetCount();
        MVConfig GetConfig();

        MVValueSequenceEnumerator GetSubsetEnumerator(UInt64 start, UInt64 count);
        void GenerateXML(MVXmlWriter xw, MVXmlSerializationOptions opts);

        /// <summary>
        /// Unlike the container versions, these range queries return their UInt64 counts directly.
        /// </summary>
        UInt64 GetCountBeforeNextId(UInt64 start);
        UInt64 GetCountBeforeValueRange(UInt64 start, MVValue low, MVValue high);
        UInt64 GetCountInValueRange(UInt64 start, MVValue low, MVValue high);

        // Returns count from the given start before an op of the range has a differenct value.
        UInt64 GetCountBeforeNextMVType(UInt64 start);

        // Get the minimum and maximum values in a range.
        void GetMinMaxValue(UInt64 start, UInt64 count, out MVValue min, out MVValue max);

        // Get the least significant bit index where the sequence starts to vary. This function is different from
        // counting the hamming distance between the min and max values.
        // E.g. the sequence from 0 to 50 counting by 3 has 110010 bits of variance, so this function would return 2 for that subset.
        int GetLowBitOfVariance(UInt64 start, UInt64 count);

        // Returns a string representation of the entire MVArray.
        string ToString(MVValueFormat format);

        bool RangeEquals(UInt64 myStart, MVValueSequence other, UInt64 otherStart, UInt64 count);

        bool IsConst();
        bool IsValueAndIdConst();

        // True iff the values are non-decreasing in the traffic stream range beginning at start, continuing for count entries.
        bool IsNondecreasing(UInt64 start, UInt64 count);

        MVValueSequence ReverseLens(MVValueSequence childSequence, MVValueSequence childIndexes);
        MVValueSequence CreateSortedIndex(UInt64 start, UInt64 count);
        MVValueSequence CreateSortedIndexWithDupStatus(UInt64 start, UInt64 count, out MVValueSequence dupStatus);

        bool BinarySearchValueRange(MVValue searchLow, MVValue searchHigh, UInt64 searchStart, UInt64 searchCount, out UInt64 matchStart, out UInt64 matchCount);

        /// <summary>
        /// Each remap is driven by a caller's delegate. RemapIds maps each old id string to a new
        /// one, and both RemapIdToValue variants map an id to an MVValue under a new MVConfig.
        /// RemapSequences maps a sequence, either by delegate or by visitor.
        /// </summary>
        MVValueSequence RemapIds(RemapIdsDelegate remapDel);
        MVValueSequence RemapIdToValue(RemapIdToValueDelegate remapDel, MVConfig newConfig);
        MVValueSequence RemapIdToValue2(RemapIdToValueDelegate remapDel, MVConfig newConfig);
        MVValueSequence RemapSequences(RemapSequencesDelegate remapDel);
        MVValueSequence RemapSequences(MVRemapSequencesVisitor visitor);
        MVValueSequence NormalizeSequence();

        /// <summary>
        /// Add is overloaded to take either a single MVValue or another sequence; Multiply takes a
        /// UInt64.
        /// </summary>
        MVValueSequence Add(MVValue amount);
        MVValueSequence Multiply(UInt64 amount);
        MVValueSequence Add(MVValueSequence other);
        MVValueSequence Negate();
        MVValueSequence Subtract(MVValueSequence other);
        MVValueSequence LimitToTop(UInt64 count);
        MVValueSequence LimitToBottom(UInt64 start);
        MVValueSequence Limit(UInt64 start, UInt64 count);
        MVValueSequence ExtractValues(MVValueSequence indexes);

        MVValueSequence LogicalNot(MVValue other);
        MVValueSequence ReverseOrder();

        /// <summary>
        /// Takes a per-value conversion delegate and the MVConfig for the converted sequence.
        /// </summary>
        MVValueSequence ConvertValueType(ValueTypeConvertDelegate convertDel, MVConfig newConfig);
    }

    /// <summary>
    /// Takes the old id string and returns the id to use in its place.
    /// </summary>
    public delegate string RemapIdsDelegate(string oldId);
    public delegate MVValue RemapIdToValueDelegate(string id);
    public delegate MVValueSequence RemapSequencesDelegate(MVValueSequence oldSeq);

    public delegate MVValue ValueTypeConvertDelegate(MVValue v);

    /// <summary>
    /// Has the MoveNext and Current shape of IEnumerator without deriving from it, and adds a
    /// TrafficId string beside Current.
    /// </summary>
    public interface MVValueSequenceEnumerator
    {
        bool MoveNext();

        MVValue Current { get; }
        string TrafficId { get; }
    }

    /// <summary>
    /// Attributes can be read one at a time through GetAttribute, or all together as a Hashtable.
    /// Child traversal is split into ChildrenStart, ChildrenNext and ChildrenEnd, and ChildrenNext
    /// reports a bool.
    /// </summary>
    public interface MVXmlReader
    {
        string GetAttribute(string name);
        Hashtable GetAttributes();
        string GetTagName();
        string GetText();

        void ChildrenStart();
        bool ChildrenNext();
        void ChildrenEnd();
    }

    /// <summary>
    /// Member names and parameter lists match those of System.Xml.XmlWriter, so an implementation
    /// can forward each call to one. WriteStartElement and WriteEndElement bracket an element,
    /// while WriteElementString writes a complete element with its text.
    /// </summary>
    public interface MVXmlWriter
    {
        void WriteStartElement(string tagName);
        void WriteAttributeString(string name, string value);
        void WriteElementString(string tagName,
                                string value);  
        void WriteEndElement();
        void WriteString(string text);
    }

    #region Internal Interfaces
    /// <summary>
    /// SetContext takes a whole sequence, and Add takes one value with its traffic id.
    /// </summary>
    internal interface ValueFilter
    {
        void Add(MVValue val, string trafficId);
        void SetContext(MVValueSequence stack);
        void Flush();
    }

    #endregion
}

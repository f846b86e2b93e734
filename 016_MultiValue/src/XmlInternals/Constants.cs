/*
 * Holds the XML element and attribute names used by MultiValue as string constants in one internal
 * static class, so each name is spelled in only one place.
 */
namespace MultiValue.XmlInternals
{
    /// <summary>
    /// Being const, each value is copied into every place it is used at compile time. Because the
    /// class is internal, every use is inside this assembly, so changing a string changes that XML
    /// name at every use site.
    /// </summary>
    static internal class Constants
    {
        //Xml tag names.
        public const string sSequence  = "sequence";
        public const string sLength    = "length";
        public const string sFormat    = "format";
        public const string sName      = "name";
        public const string sId        = "id";
        public const string sMultiValue = "multiValue";
        public const string sCounter   = "counter";
        public const string sStartValue= "startValue";
        public const string sStepValue = "stepValue";
        public const string sStepCount = "stepCount";
        public const string sIncrement = "increment";
        public const string sArray     = "array";
        public const string sValue     = "value";
        public const string sMesh      = "mesh";
        public const string sCountBetweenSteps  = "countBetweenSteps";
        public const string sTotalCount= "totalCount";
        public const string sList      = "list";
        public const string sNest      = "nest";
        public const string sIdsFrom   = "idsFrom";
        public const string sLimit     = "limit";
        public const string sStart     = "start";
        public const string sCount     = "count";
        public const string sIdmap     = "idmap";
        public const string sIds       = "ids";
        public const string sValues    = "values";
        public const string sStrFormat  = "strFormat";
        public const string sValueFormatOptions = "valueFormatOptions";
        public const string sVFO_LeadingZeros   = "leadingZeros";
        public const string sRandom    = "random";
        public const string sSeed      = "seed";
        public const string sFixedBits = "fixedBits";
        public const string sMask      = "mask";
        /// <summary>
        /// These four names match the MVValueType members kRemoveProtocol, kRemovePacket,
        /// kNotApplicable and kReserveSlot.
        /// </summary>
        public const string sRemoveProtocol = "removeProtocol";
        public const string sRemovePacket   = "removePacket";
        public const string sNotApplicable  = "notApplicable";
        public const string sReserveSlot    = "reserveSlot";
        public const string sMinMaxFilter   = "minmax";
        public const string sRollover       = "rollover";
        public const string sMinValue       = "minValue";
        public const string sMaxValue       = "maxValue";
        public const string sSubset         = "subset";
        public const string sOffset         = "offset";
        public const string sStep           = "step";
        public const string sCountPerStep     = "countPerStep";
        public const string sRandomNoDups     = "randomNoDups";
        public const string sReverseDirection = "reverseDirection";
        public const string sStride           = "stride";
    }
}

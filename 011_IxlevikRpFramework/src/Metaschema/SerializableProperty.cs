/*
 * Declares marker attributes for node properties and assemblies, property validators, and a
 * Verifier that checks text made of choices, numbers and ranges. Each validator implements
 * IPropertyValidator.Validate with one convention: it returns true when the value passes. On
 * failure it returns false when dontThrow is set, and otherwise throws SchemaValidationException.
 * That exception uses ErrorMessageFormat when one is given and a built-in message naming the
 * property otherwise. Where a validator walks collections, it checks them item by item and the
 * first failing item decides the result.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Text.RegularExpressions;
using MultiValue;

namespace Ixlevik.RpFramework.Metaschema
{
    /// <summary>
    /// Only properties carrying this attribute are listed by SchemaNode.MetaSchema; all others are
    /// left out.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
    public class SerializableProperty : Attribute
    {
        public SerializableProperty() { }
    }

    [AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
    public sealed class ShadowedAttribute : Attribute
    {
        public ShadowedAttribute() { }
    }

    [AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
    public class SynchronizedAttribute : Attribute
    {
        public SynchronizedAttribute() { }
    }

    /// <summary>
    /// Applied to an assembly, possibly several times, with each instance pairing a former type
    /// name with the type now used in its place.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, Inherited = false, AllowMultiple = true)]
    public sealed class TypeRenamedToAttribute : Attribute
    {
        public readonly string OldName;
        public readonly Type CurrentType;
        public TypeRenamedToAttribute(string oldName, Type type)
        {
            OldName = oldName;
            CurrentType = type;
        }
    }

    [AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
    public sealed class ValidationMaxLengthAttribute : Attribute, IPropertyValidator
    {
        public readonly UInt64 MaxLength;
        public readonly string ErrorMessageFormat;
        
        public ValidationMaxLengthAttribute(UInt64 maxLength) 
        { 
            MaxLength = maxLength; 
        }

        public ValidationMaxLengthAttribute(UInt64 maxLength, string errorMessageFormat) 
        { 
            MaxLength = maxLength;
            ErrorMessageFormat = errorMessageFormat;
        }

        /// <summary>
        /// The length is the int value itself, a string's character count, a collection's Count or
        /// a sequence's count; any other type passes unchecked. With MaxLength 3, the string "abcd"
        /// gives 4, which exceeds 3 and fails. A custom message receives the length as {0} and the
        /// limit as {1}.
        /// </summary>
        public bool Validate(Type containerType, string propertyName, object value, bool dontThrow)
        {
            UInt64 length = UInt64.MaxValue;
            if (value is int)
                length = (UInt64)(int)value;
            else if (value is string)
                length = (UInt64)((string)value).Length;
            else if (value is ICollection)
                length = (UInt64)((ICollection)value).Count;
            else if (value is MVValueSequence)
                length = ((MVValueSequence)value).GetCount();
            else
                return true;

            if (length > MaxLength)
            {
                if (dontThrow)
                    return false;

                if (ErrorMessageFormat == null || ErrorMessageFormat.Length == 0)
                    throw new SchemaValidationException("{0} length {1} exceeds maximum length {2}", SchemaValidationException.GetPropertyDisplayName(containerType, propertyName), length, MaxLength);
                else
                    throw new SchemaValidationException(ErrorMessageFormat, length, MaxLength);
            }
            return true;
        }
    }

    [AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
    public class ValidationMinMaxAttribute : Attribute, IPropertyValidator
    {
        /// <summary>
        /// Null means no bound; the constructors leave a bound null when given the type's extreme
        /// value or an empty string.
        /// </summary>
        public readonly object MinValue;
        public readonly object MaxValue;
        public readonly string ErrorMessageFormat;
        /// <summary>
        /// Set only by the string constructor, and used to format sequence bounds in messages.
        /// </summary>
        private readonly MVConfig m_mvconfig = null;
        /// <summary>
        /// long.MinValue or long.MaxValue disables that side, so (0, long.MaxValue, null) checks
        /// only a lower bound of 0.
        /// </summary>
        public ValidationMinMaxAttribute(long min, long max, string errorMessageFormat)
        {
            if (min != long.MinValue) MinValue = min;
            if (max != long.MaxValue) MaxValue = max;
            ErrorMessageFormat = errorMessageFormat;
        }
        
        public ValidationMinMaxAttribute(double min, double max, string errorMessageFormat)
        {
            if (min != double.MinValue) MinValue = min;
            if (max != double.MaxValue) MaxValue = max;
            ErrorMessageFormat = errorMessageFormat;
        }
        
        /// <summary>
        /// Bounds are parsed into MVValue objects with the given format and length, so they apply
        /// to MVValueSequence values.
        /// </summary>
        public ValidationMinMaxAttribute(string min, string max, int length, MVValueFormat format, string errorMessageFormat)
        {
            m_mvconfig = new MVConfig(format, length);

            if (min != null && min.Length > 0)
                MinValue = MVValueParse.ParseValue(min, format, length);

            if (max != null && max.Length > 0)
                MaxValue = MVValueParse.ParseValue(max, format, length);
            ErrorMessageFormat = errorMessageFormat;
        }

        /// <summary>
        /// Returns true, with min and max left null, when every value from position start through
        /// start+count-1 of seq lies within the bounds. Returns false, with min and max set to that
        /// range's smallest and largest values, when a bound is crossed. An empty range passes.
        /// </summary>
        private  bool GetMinMaxIfOutOfRange(MVValueSequence seq, UInt64 start, UInt64 count, out MVValue min, out MVValue max)
        {
            min = null; 
            max = null;

            if (count == 0)
                return true;

            // A filter's own min and max give a quick pass; if either crosses a bound, the general
            // computation below fills min and max.
            if (seq is MVMinMaxFilter)
            {
                MVMinMaxFilter filter = seq as MVMinMaxFilter;

                if (!((MinValue is MVValue && filter.GetMinValue().LessThan((MVValue)MinValue)) ||
                    (MaxValue is MVValue && ((MVValue)MaxValue).LessThan(filter.GetMaxValue()))))
                {
                    return true;
                }
            }
            else if (seq is MVList)
            {
                // Walks the inner sequences and skips those that end before start. With inner
                // counts 5 and 5, start 7 and count 2, the first is skipped and start becomes 2.
                // The second then gives 5 - 2 = 3 values, which is clipped to 2, and is checked
                // from position 2.
                foreach (MVValueSequence innerSeq in ((MVList)seq).GetSequences())
                {
                    if (innerSeq.GetCount() <= start)
                    {
                        start -= innerSeq.GetCount();
                        continue;
                    }

                    UInt64 count2 = innerSeq.GetCount() - start;
                    if (count2 > count)
                        count2 = count;

                    if (!GetMinMaxIfOutOfRange(innerSeq, start, count2, out min, out max))
                        return false;

                    // Later inner sequences are read from their beginning until count is used up.
                    start = 0;
                    count -= count2;
                    if (count == 0)
                        break;
                }

                return true;
            }
            else if (seq is MVLimit)
            {
                MVLimit limit = (MVLimit)seq;
                // Recurses into the limit's own inner sequence, using the limit's start and count.
                return GetMinMaxIfOutOfRange(limit.GetInnerSequence(), limit.GetStart(), limit.GetCount(), out min, out max);
            }

            seq.GetMinMaxValue(start, count, out min, out max);

            if (MinValue is MVValue && min.LessThan((MVValue)MinValue))
                return false;

            if (MaxValue is MVValue && ((MVValue)MaxValue).LessThan(max))
                return false;

            // Cleared so that a true result never carries values.
            min = max = null;
            return true;
        }

        public bool Validate(Type containerType, string propertyName, object value, bool dontThrow)
        {
            // Sequences are checked only against MVValue bounds from the string constructor, and
            // the minimum is tested before the maximum. A custom message receives the offending
            // value, the minimum and the maximum as {0}, {1} and {2}, each formatted with the
            // stored MVConfig; an absent bound appears as an empty string.
            if (value is MVValueSequence)
            {
                MVValueSequence seq = (MVValueSequence)value;

                MVValue seqMin, seqMax;
                if (GetMinMaxIfOutOfRange(seq, 0, seq.GetCount(), out seqMin, out seqMax))
                    return true;

                if (MinValue is MVValue && seqMin.LessThan((MVValue)MinValue))
                {
                    if (dontThrow)
                        return false;

                    string valueStr = seqMin.Format(m_mvconfig.format);
                    string minStr = MinValue is MVValue ? ((MVValue)MinValue).Format(m_mvconfig.format) : String.Empty;
                    string maxStr = MaxValue is MVValue ? ((MVValue)MaxValue).Format(m_mvconfig.format) : String.Empty;
                    if (ErrorMessageFormat == null || ErrorMessageFormat.Length == 0)
                        throw new SchemaValidationException("Value {0} for {1} is lesser than minimal value {2}", valueStr, SchemaValidationException.GetPropertyDisplayName(containerType, propertyName), minStr);
                    else    
                        throw new SchemaValidationException(ErrorMessageFormat, valueStr, minStr, maxStr);
                }
                
                if (MaxValue is MVValue && ((MVValue)MaxValue).LessThan(seqMax))
                {
                    if (dontThrow)
                        return false;

                    string valueStr = seqMax.Format(m_mvconfig.format);
                    string minStr = MinValue is MVValue ? ((MVValue)MinValue).Format(m_mvconfig.format) : String.Empty;
                    string maxStr = MaxValue is MVValue ? ((MVValue)MaxValue).Format(m_mvconfig.format) : String.Empty;
                    if (ErrorMessageFormat == null || ErrorMessageFormat.Length == 0)
                        throw new SchemaValidationException("Value {0} for {1} is greater than maximal value {2}", valueStr, SchemaValidationException.GetPropertyDisplayName(containerType, propertyName), maxStr);
                    else    
                        throw new SchemaValidationException(ErrorMessageFormat, valueStr, minStr, maxStr);
                }

                return true;
            }

            if (value == null)
                return true;

            Type type = value.GetType();

            // Strings and numbers take this branch. Each bound is converted to the value's own
            // type before comparing, so a long minimum of 5 checked against the int 3 becomes int
            // 5, and 3 < 5 fails. The converted bound is passed along with the exception.
            if (value is IComparable)
            {
                if (MinValue != null)
                {
                    object typedMin = Convert.ChangeType(MinValue, type);
                    if (((IComparable)value).CompareTo(typedMin) < 0)
                    {
                        if (dontThrow)
                            return false;

                        if (ErrorMessageFormat == null || ErrorMessageFormat.Length == 0)
                            throw new SchemaValidationException(typedMin, String.Format("Value {0} for {1} is lesser than minimal value {2}", value, SchemaValidationException.GetPropertyDisplayName(containerType, propertyName), MinValue));
                        else
                            throw new SchemaValidationException(typedMin, String.Format(ErrorMessageFormat, value, MinValue, MaxValue));
                    }
                }

                if (MaxValue != null)
                {
                    object typedMax = Convert.ChangeType(MaxValue, type);
                    if (((IComparable)value).CompareTo(typedMax) > 0)
                    {
                        if (dontThrow)
                            return false;

                        if (ErrorMessageFormat == null || ErrorMessageFormat.Length == 0)
                            throw new SchemaValidationException(typedMax, String.Format("Value {0} for {1} is greater than maximal value {2}", value, SchemaValidationException.GetPropertyDisplayName(containerType, propertyName), MaxValue));
                        else
                            throw new SchemaValidationException(typedMax, String.Format(ErrorMessageFormat, value, MinValue, MaxValue));
                    }
                }

                return true;
            }
            else if (value is IEnumerable)
            {
                foreach (object item in (IEnumerable)value)
                {
                    if (!Validate(containerType, propertyName, item, dontThrow))
                        return false;
                }
                return true;
            }

            return true; // unknown - don't validate
        }
    }
    [AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
    public class ValidationMVFormatAttribute : Attribute, IPropertyValidator
    {
        public readonly int Length;
        public readonly MVValueFormat Format;
        public readonly Type EnumType;
        public ValidationMVFormatAttribute(int length, MVValueFormat format)
        {
            // A length of zero or less is replaced by the format's default length from
            // DefaultValueAttribute.GetLength.
            if (length <= 0)
                length = DefaultValueAttribute.GetLength(format);

            Length = length;
            Format = format;
        }

        public ValidationMVFormatAttribute(int length, MVValueFormat format, Type enumType)
            : this(length, format)
        {
            EnumType = enumType;
        }

        /// <summary>
        /// Passes for any MVValueSequence and fails for null or any other type; Length, Format and
        /// EnumType are not consulted here.
        /// </summary>
        public bool Validate(Type containerType, string propertyName, object value, bool dontThrow)
        {
            MVValueSequence seq = value as MVValueSequence;

            if (seq == null)
            {
                if (dontThrow)
                    return false;

                throw new SchemaValidationException("{0} cannot be null.", SchemaValidationException.GetPropertyDisplayName(containerType, propertyName), 1);
            }

            return true;
        }
    }

    [AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
    public sealed class ValidationRegExAttribute : Attribute, IPropertyValidator
    {
        public readonly string RegExpression;
        public readonly string ErrorMessageFormat;
        
        public ValidationRegExAttribute(string regex) 
        { 
            RegExpression = regex; 
        }
        
        public ValidationRegExAttribute(string regex, string errorMessageFormat) 
        { 
            RegExpression = regex; 
            ErrorMessageFormat = errorMessageFormat; 
        }

        public bool Validate(Type containerType, string propertyName, object value, bool dontThrow)
        {
            // Strings are tested whole, while other enumerables are tested item by item.
            if (value is IEnumerable && !(value is string))
            {
                foreach (object item in (IEnumerable)value)
                {
                    if (!Validate(containerType, propertyName, item, dontThrow))
                        return false;
                }
                return true;
            }

            // The invariant culture keeps number text stable, for example 1.5 rather than 1,5; a
            // null value becomes an empty string.
            string strValue = Convert.ToString(value, CultureInfo.InvariantCulture);

            // The pattern is wrapped in a group anchored at the start and end of the input, so it
            // must match the whole text: with [0-9]+, "12" passes and "12a" fails.
            Match match = Regex.Match(strValue, @"\A(?:" + RegExpression + @")\z");
            if (!match.Success || match.Length != strValue.Length)
            {
                if (dontThrow)
                    return false;

                // A custom message receives the text as {0} and the pattern as {1}.
                if (ErrorMessageFormat == null || ErrorMessageFormat.Length == 0)
                    throw new SchemaValidationException("{0} value \"{1}\" has wrong format.", SchemaValidationException.GetPropertyDisplayName(containerType, propertyName), strValue);
                else
                    throw new SchemaValidationException(ErrorMessageFormat, strValue, RegExpression);
            }

            return true;
        }
    }

    public class Verifier
    {
        /// <summary>
        /// Returns null when the trimmed input is empty or every entry is valid; otherwise returns
        /// the collected messages, each starting with a line break.
        /// </summary>
        public static string VerifyMultipleChoicesAndIntegerRanges(Schema i_schema, string i_value, long i_min, long i_max)
        {
            string errorMessage = null;
            i_value = i_value.Trim();
            if (i_value.Length == 0) return errorMessage;

            //extract choices
            ArrayList choices = new ArrayList();
            // A schema whose Choices cannot be enumerated is treated as having no choices.
            try
            {
                foreach (Schema.Choice c in i_schema.Choices)
                {
                    choices.Add(c.Name);
                }
            }
            catch { }

            ArrayList newList = new ArrayList();

            // A run of semicolons with surrounding spaces counts as one separator, so "1; ;3"
            // gives 1 and 3.
            string[] splitList = Regex.Split(i_value, @"(?:\s*;\s*)+");
            foreach (string s in splitList)
            {
                string s_trim = s.Trim();
                // Entries equal to a choice name are accepted without further checks. Every other
                // entry must be a decimal or 0x hex number, or a range of two such numbers joined
                // by a dash.
                if (s_trim.Length != 0 && !choices.Contains(s_trim))
                {
                    string pattern = @"^\s*(\d+|0x[\da-f]+)\s*(\-\s*(\d+|0x[\da-f]+)\s*)?$";
                    Match match = Regex.Match(s_trim, pattern, RegexOptions.IgnoreCase);
                    if (!match.Success)
                        errorMessage += String.Format("\r\nValue {0} is not valid.", s_trim);
                    else
                    {
                        // Both ends of a range are kept as separate values, so "0x10 - 20" adds
                        // 0x10 and 20, and each is checked against the bounds on its own.
                        string[] splitRange = Regex.Split(s_trim, @"\s*-\s*");
                        foreach (string str in splitRange)
                            newList.Add(str);
                    }
                }
            }

            // check whether Values are in Range
            foreach (string value in newList)
            {
                // Each collected value is parsed and then range-checked. With i_min 0 and i_max
                // 15, 0x10 parses to 16 and is reported as out of range.
                long longValue = 0;
                string hexVal = value.ToLower(); 
                try
                {
                    if (hexVal.StartsWith("0x"))
                    {
                        hexVal = hexVal.Remove(0, 2);
                        longValue = System.Int64.Parse(hexVal, NumberStyles.HexNumber);
                    }
                        
                    else
                        longValue = System.Int64.Parse(hexVal, NumberStyles.Integer);
                }
                catch (OverflowException)
                {
                    // this error will be raised in the if bellow
                    longValue = (System.Int64)i_max + 1;
                }
                catch
                {
                    // Any other parse failure is reported, and the range check is skipped for that
                    // value.
                    errorMessage += String.Format("\r\nValue {0} is not a valid number.", value);
                    continue;
                }
                
                if (longValue < i_min || longValue > i_max)
                    errorMessage += String.Format("\r\nValue {0} is not in the range {1}..{2}.", value, i_min, i_max);
            }

            return errorMessage;
        }
    }

    [AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
    public sealed class WeakReferenceAttribute : Attribute
    {
        public WeakReferenceAttribute()
        { }
    }
}

using System;
using System.Globalization;
using MultiValue;

namespace Ixlevik.RpFramework.Metaschema
{
    /// <summary>
    /// Help text of a remote class, method, parameter, property or enum value.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, Inherited = true, AllowMultiple = false)]
    public sealed class HelpAttribute : Attribute
    {
        public readonly string Text;

        public HelpAttribute(string text)
        {
            Text = text;
        }
    }

    /// <summary>
    /// Text and summary of a generated property or method, as XML fragments.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Method, Inherited = true, AllowMultiple = false)]
    public sealed class PropertyMetadataAttribute : Attribute
    {
        public readonly string Xml;

        public PropertyMetadataAttribute(string xml)
        {
            Xml = xml;
        }
    }

    /// <summary>
    /// Position of a member when the members of a remote class are listed.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, Inherited = true, AllowMultiple = false)]
    public sealed class DisplayOrderAttribute : Attribute
    {
        public readonly int Order;

        public DisplayOrderAttribute(int order)
        {
            Order = order;
        }
    }

    /// <summary>
    /// A sub-node property that may hold an object of a type derived from the declared one.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
    public sealed class PolymorphicAttribute : Attribute
    {
        public PolymorphicAttribute() { }
    }

    /// <summary>
    /// A property that is not stored, and that is not read back while events are disabled.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
    public sealed class RuntimeOnlyAttribute : Attribute
    {
        public RuntimeOnlyAttribute() { }
    }

    /// <summary>
    /// Initial value of a property. Each typed getter converts the one given value, so a long
    /// default also serves an enum property through LongValue.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
    public sealed class DefaultValueAttribute : Attribute
    {
        private readonly object m_value;
        private readonly MVConfig m_mvconfig;

        public DefaultValueAttribute(bool value) { m_value = value; }

        public DefaultValueAttribute(long value) { m_value = value; }

        public DefaultValueAttribute(double value) { m_value = value; }

        public DefaultValueAttribute(string value) { m_value = value; }

        /// <summary>
        /// Default of a multi-value property: one value in the given format. A length of zero or
        /// less takes the format's default length.
        /// </summary>
        public DefaultValueAttribute(string value, int length, MVValueFormat format)
        {
            if (length <= 0)
                length = GetLength(format);
            m_value = value;
            m_mvconfig = new MVConfig(format, length);
        }

        public bool BoolValue
        {
            get { return Convert.ToBoolean(m_value, CultureInfo.InvariantCulture); }
        }

        public long LongValue
        {
            get { return Convert.ToInt64(m_value, CultureInfo.InvariantCulture); }
        }

        public double DoubleValue
        {
            get { return Convert.ToDouble(m_value, CultureInfo.InvariantCulture); }
        }

        public string StringValue
        {
            get { return Convert.ToString(m_value, CultureInfo.InvariantCulture); }
        }

        /// <summary>
        /// A new one-value sequence on each call. Without a format the value's text picks it.
        /// </summary>
        public MVValueSequence MVSequenceValue
        {
            get
            {
                MVConfig config = m_mvconfig ?? MVValueParse.AutoDetectConfig(StringValue);
                return new MVArray(MVValueParse.ParseValue(StringValue, config.format, config.length), string.Empty, config);
            }
        }

        /// <summary>
        /// The bit length of a value in the given format when none is given: fixed for addresses,
        /// 256 for strings and 32 for numbers.
        /// </summary>
        public static int GetLength(MVValueFormat format)
        {
            switch (format)
            {
                case MVValueFormat.kIPv6:
                    return 128;
                case MVValueFormat.kMAC:
                    return 48;
                case MVValueFormat.kMACVLAN:
                    return 70;
                case MVValueFormat.kMACSiteId:
                    return 32 + 48;
                case MVValueFormat.kMACVLANSiteId:
                    return 102;
                case MVValueFormat.kMACMAC:
                    return 48 + 48;
                case MVValueFormat.kFCID:
                    return 24;
                case MVValueFormat.kString:
                    return 256;
                case MVValueFormat.kDecimalSigned8:
                    return 8;
                default:
                    return 32;
            }
        }
    }
}

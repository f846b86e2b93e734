/*
 * Serializes a value sequence into a "multiValue" XML element through the MVXmlWriter interface.
 * The format and length attributes come from the sequence's config, and then the sequence writes
 * its own content inside the element. A second overload writes value-format options as a single
 * "valueFormatOptions" element carrying one attribute. GetFormat maps format enum members to the
 * text used in the format attribute.
 */
using System;

namespace MultiValue.XmlInternals
{
    public static class Generate
    {
        /// <summary>
        /// Formats missing from the switch return "unknown" instead of throwing, so serialization
        /// still succeeds but the specific format name is lost.
        /// </summary>
        private static String GetFormat(MVValueFormat format)
        {
            switch (format)
            {
                case MVValueFormat.kBool: return "bool";
                case MVValueFormat.kString: return "string";
                case MVValueFormat.kFloat: return "float";
                case MVValueFormat.kFloatEng: return "floatEng";
                case MVValueFormat.kIPv4: return "ipv4";
                case MVValueFormat.kFCID: return "fcid";
                case MVValueFormat.kIPv6: return "ipv6";
                case MVValueFormat.kMAC: return "mac";
                case MVValueFormat.kMACVLAN: return "macVlan";
                case MVValueFormat.kATM: return "atm";
                case MVValueFormat.kDecimal: return "decimal";
                case MVValueFormat.kDecimalSigned8: return "decimalSigned8";
                case MVValueFormat.kHex: return "hex";
                case MVValueFormat.kMACVLANSiteId: return "macVlanSiteId";
                case MVValueFormat.kMACSiteId: return "macSiteId";
                case MVValueFormat.kDebug: return "debug";
                case MVValueFormat.kHex8WithSpaces: return "hex8WithSpaces";
                case MVValueFormat.kHex8WithColons: return "hex8WithColons";
                case MVValueFormat.kMACMAC: return "macMac";
                case MVValueFormat.kDecimalFixed2: return "decimalFixed2";
                case MVValueFormat.kVarLenHex: return "varLenHex";
            }
            return "unknown";
        }

        public static void GenerateXml(MVXmlWriter xw, MVValueSequence seq, MVXmlSerializationOptions opts)
        {
            xw.WriteStartElement("multiValue");
            MVConfig config = seq.GetConfig();
            // A missing config is replaced by a default MVConfig, so the format and length
            // attributes are written every time, with values taken from MVConfig's defaults.
            if (config == null) {
                config = new MVConfig();
            }
            // Attributes have to be written before seq.GenerateXML adds child content, because an
            // XmlWriter-backed writer rejects attributes once element content has started.
            xw.WriteAttributeString("format", GetFormat(config.format));
            xw.WriteAttributeString("length", config.length.ToString());
            seq.GenerateXML(xw, opts);
            // Closes the multiValue element, so the sequence must leave the writer at the same
            // nesting depth it received.
            xw.WriteEndElement();
        }

        public static void GenerateXml(MVXmlWriter xw, MVValueFormatOptions opts)
        {
            xw.WriteStartElement("valueFormatOptions");
            xw.WriteAttributeString("leadingZeros", opts.leadingZeros.ToString());
            xw.WriteEndElement();
        }

    }

}

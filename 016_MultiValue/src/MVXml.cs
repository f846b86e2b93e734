/*
 * Defines MVConfig, a value-equal pair of value format and length, a serialization options holder,
 * and the MVXml facade. The facade's overloads wrap System.Xml writers, readers or strings in
 * adapters and forward to the XmlInternals Generate and Parse routines.
 */
using System;
using System.Text;
using System.Xml;
using MultiValue.XmlInternals;

namespace MultiValue {

public class MVConfig {

    public readonly MVValueFormat format;
    public readonly int length;

    public MVConfig() {
        format = MVValueFormat.kUnknown;
        length = -1;
    }

    public MVConfig(MVValueFormat format, int length) {
        this.format = format;
        this.length = length;
    }

    /// <summary>
    /// XOR of the format's hash and the length, consistent with Equals, so equal configs hash alike
    /// and MVConfig can serve as a dictionary key.
    /// </summary>
    public override int GetHashCode() {
        return format.GetHashCode() ^ length;
    }

    public override bool Equals(Object other) {
        MVConfig other2 = other as MVConfig;
        // Null or a non-MVConfig argument compares unequal.
        if (other2 == null) {
            return false;
        }
        return format == other2.format && length == other2.length;
    }
}


public class MVXmlSerializationOptions {
    /// <summary>
    /// Left false in the default options built by the GenerateXml overloads that take no options.
    /// </summary>
    public Boolean SerializeMVArrayByValue;
}


public static class MVXml {

    static public void GenerateXml(System.Xml.XmlWriter xw, MVValueSequence seq) {
        MultiValue.XmlInternals.Generate.GenerateXml(new MVXmlWriterAdapter(xw), seq, new MVXmlSerializationOptions());
    }

    static public void GenerateXml(StringBuilder sb, MVValueSequence seq) {
        // The XmlTextWriter writes through a StringWriter that appends to sb, so output lands
        // after any text already in sb.
        MultiValue.XmlInternals.Generate.GenerateXml(new MVXmlWriterAdapter(new System.Xml.XmlTextWriter(new System.IO.StringWriter(sb))), seq, new MVXmlSerializationOptions());
    }

    static public void GenerateXml(MVXmlWriter xw, MVValueSequence seq) {
        MultiValue.XmlInternals.Generate.GenerateXml(xw, seq, new MVXmlSerializationOptions());
    }

    static public void GenerateXml(MVXmlWriter xw, MVValueSequence seq, MVXmlSerializationOptions opts) {
        MultiValue.XmlInternals.Generate.GenerateXml(xw, seq, opts);
    }

    static public String GenerateXml(MVValueSequence seq) {
        StringBuilder sb = new StringBuilder();
        // Builds the text through the StringBuilder overload and returns all of it.
        GenerateXml(sb, seq);
        return sb.ToString();
    }

    static public MVValueSequence ParseLegacyMultiValue(System.Xml.XmlReader xr,
                                                        String id) {
        return MultiValue.XmlInternals.Parse.ParseLegacyMultiValue(new MVXmlReaderAdapter(xr), id);
    }

    static public MVValueSequence ParseLegacyMultiValue(String xmlFragment,
                                                        String id) {
        // XmlNodeType.Element with a null context makes XmlTextReader parse the string as an
        // element fragment rather than a full document; id is passed unchanged to the parser.
        return MultiValue.XmlInternals.Parse.ParseLegacyMultiValue(new MVXmlReaderAdapter(new XmlTextReader(xmlFragment, XmlNodeType.Element, null)), id);
    }

    static public MVValueSequence ParseLegacyMultiValue(MVXmlReader xr,
                                                        String id) {
        return MultiValue.XmlInternals.Parse.ParseLegacyMultiValue(xr, id);
    }

    static public MVValueSequence ParseMultiValue(XmlReader xr) {
        return MultiValue.XmlInternals.Parse.ParseMultiValue(new MVXmlReaderAdapter(xr));
    }

    static public MVValueSequence ParseMultiValue(String xmlFragment) {
        return MultiValue.XmlInternals.Parse.ParseMultiValue(new MVXmlReaderAdapter(new XmlTextReader(xmlFragment, XmlNodeType.Element, null)));
    }

    static public MVValueSequence ParseMultiValue(MVXmlReader xr) {
        return MultiValue.XmlInternals.Parse.ParseMultiValue(xr);
    }
}
}

using System;

namespace Ixlevik.RpFramework.Server.Marshaller.Binary.BinarySchema
{
    /// <summary>
    /// Whether a generated member is an attribute (property) or an operation (method).
    /// </summary>
    public enum SchemaKind
    {
        AttributeKind,
        OperationKind
    }

    /// <summary>
    /// How often a property may be set: at any time, or once.
    /// </summary>
    public enum XUpdateMode
    {
        Unrestricted,
        Once
    }

    /// <summary>
    /// What a client may do with a property: read it, or nothing.
    /// </summary>
    public enum XAccessMode
    {
        Read,
        None
    }

    /// <summary>
    /// The schema kind of a generated member, with its type text and two generator flags.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Method, Inherited = true, AllowMultiple = false)]
    public sealed class XPropertyAttribute : Attribute
    {
        public readonly SchemaKind Kind;
        public readonly string Type;
        public readonly bool Flag1;
        public readonly bool Flag2;

        public XPropertyAttribute(SchemaKind kind, string type, bool flag1, bool flag2)
        {
            Kind = kind;
            Type = type;
            Flag1 = flag1;
            Flag2 = flag2;
        }
    }

    [AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
    public sealed class XUpdateAttribute : Attribute
    {
        public readonly XUpdateMode Mode;

        public XUpdateAttribute(XUpdateMode mode)
        {
            Mode = mode;
        }
    }

    [AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
    public sealed class XAccessAttribute : Attribute
    {
        public readonly XAccessMode Mode;

        public XAccessAttribute(XAccessMode mode)
        {
            Mode = mode;
        }
    }

    /// <summary>
    /// The path of a property in the stored form of its object.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
    public sealed class XPathAttribute : Attribute
    {
        public string ms_xpath;
    }
}

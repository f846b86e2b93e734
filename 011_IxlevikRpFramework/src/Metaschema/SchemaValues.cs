namespace Ixlevik.RpFramework.Metaschema
{
    /// <summary>
    /// Schema of a long property (SchemaNode.ToSchema).
    /// </summary>
    public class SchemaInt : Schema
    {
        internal SchemaInt(PropertyMetadata data) : base(data) { }

        public override eType SchemaType { get { return eType.kInt; } }
    }

    /// <summary>
    /// Schema of a double property.
    /// </summary>
    public class SchemaDouble : Schema
    {
        internal SchemaDouble(PropertyMetadata data) : base(data) { }

        public override eType SchemaType { get { return eType.kDouble; } }
    }

    /// <summary>
    /// Schema of an enum property.
    /// </summary>
    public class SchemaEnum : Schema
    {
        internal SchemaEnum(PropertyMetadata data) : base(data) { }

        public override eType SchemaType { get { return eType.kEnum; } }
    }

    /// <summary>
    /// Schema of a multi-value sequence property.
    /// </summary>
    public class SchemaMVSequence : Schema
    {
        internal SchemaMVSequence(PropertyMetadata data) : base(data) { }

        public override eType SchemaType { get { return eType.kMVSequence; } }
    }
}

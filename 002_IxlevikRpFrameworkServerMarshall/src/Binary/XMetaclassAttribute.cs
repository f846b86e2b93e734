using System;

namespace Ixlevik.RpFramework.Server.Marshaller.Binary
{
    /// <summary>
    /// What a generated remote class is: a concrete class, a mixin, a mapper or a skeleton.
    /// </summary>
    [Flags]
    public enum XProtocolSchemaKind
    {
        Concrete = 1,
        Mixin = 2,
        Mapper = 4,
        SkeletonKind = 8
    }

    /// <summary>
    /// The model element that the code generator made a class or member from, and its owner.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, Inherited = false, AllowMultiple = false)]
    public sealed class XInfoAttribute : Attribute
    {
        public string XmiId;
        public string Owner;
    }

    /// <summary>
    /// The remote class name and schema kind of a generated class.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    public sealed class XMetaclassAttribute : Attribute
    {
        public string ms_name;
        public XProtocolSchemaKind ms_schemaKind;
    }
}

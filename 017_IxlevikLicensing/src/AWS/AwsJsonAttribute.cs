namespace Ixlevik.Licensing.AWS
{
    using System;

    /// <summary>
    /// Marks a JSON member whose value is an object or a list of objects of ChildType.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    internal class AwsJsonAttribute : Attribute
    {
        public Type ChildType { get; set; }
    }
}

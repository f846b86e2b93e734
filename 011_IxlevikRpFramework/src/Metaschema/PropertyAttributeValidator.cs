using System;


namespace Ixlevik.RpFramework.Metaschema
{
	/// <summary>
	/// Represents a validator object used for validating attribute and element property values.
	/// </summary>
	public interface IPropertyValidator
	{
		/// <summary>
		/// Validates a property value of an element or attribute class.
		/// </summary>
		/// <param name="containerType">Type of the attribute or element which contains the property.</param>
		/// <param name="propertyName">Name of the property to be validated.</param>
		/// <param name="value">Value to be validated.</param>
		/// <param name="dontThrow">If true, no exceptions will be thrown is the validation fails.</param>
		/// <returns>True if validation succeeds, false if doesn't and dontThrow is true.</returns>
		bool Validate(Type containerType, string propertyName, object value, bool dontThrow);
	}

	/// <summary>
	/// ISchemaList interface offers list length validation functionality.
	/// </summary>
	public interface ISchemaList
	{
		/// <summary>
		/// Gets the minimum length of the list.
		/// </summary>
		int MinListLength { get; }

		/// <summary>
		/// Gets the maximum length of the list.
		/// </summary>
		int MaxListLength { get; }
	}
}

namespace Ixlevik.RpFramework.Metaschema
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using Ixlevik.RpFramework.Logging;

    /// <summary>
    /// Restricts a property to a list of choices. When restricted, a value that is not the same as
    /// a value from the choice list fails validation.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
    public sealed class ChoicesAttribute : Attribute, IPropertyValidator
    {
        /// <summary>
        /// A container for a valid choice
        /// </summary>
        public class Choice
        {
            /// <summary>
            /// The name of the valid choice
            /// </summary>
            public readonly string Name;

            /// <summary>
            /// The value of the valid choice
            /// </summary>
            public readonly object Value;

            /// <summary>
            /// The description of the valid choice
            /// </summary>
            public readonly string Description;

            /// <summary>
            /// Initializes a new instance of the <see cref="Choice" /> class.
            /// </summary>
            /// <param name="name">The name.</param>
            /// <param name="value">The value.</param>
            /// <param name="description">The description.</param>
            public Choice(string name, object value, string description)
            {
                this.Name = name;
                this.Value = value;
                this.Description = description;
            }

            /// <summary>
            /// Gets the string value of the choice.
            /// </summary>
            /// <value>
            /// The string value of choice.
            /// </value>
            public string StringValue
            {
                get
                {
                    return Convert.ToString(this.Value, CultureInfo.InvariantCulture);
                }
            }

            /// <summary>
            /// Gets the long value of the choice.
            /// </summary>
            /// <value>
            /// The long value of choice.
            /// </value>
            public long LongValue
            {
                get
                {
                    return Convert.ToInt64(this.Value, CultureInfo.InvariantCulture);
                }
            }

            /// <summary>
            /// Gets the double value of the choice.
            /// </summary>
            /// <value>
            /// The double value of choice.
            /// </value>
            public double DoubleValue
            {
                get
                {
                    return Convert.ToDouble(this.Value, CultureInfo.InvariantCulture);
                }
            }
        }

        /// <summary>
        /// If false, none of the values given to the attribute will be considered as a choice and none will be validated.
        /// </summary>
        public readonly bool Restricted;

        /// <summary>
        /// The list of choices that the property can have
        /// </summary>
        public readonly IList<Choice> Choices;

        /// <summary>
        /// Initializes a new instance of the <see cref="ChoicesAttribute" /> class.
        /// </summary>
        /// <param name="restricted">if set to <c>true</c> [restricted].</param>
        /// <param name="choices">The choices.</param>
        /// <exception cref="System.ArgumentException">Choices must be provided in form of triplets 
        /// "name", value, "description"</exception>
        public ChoicesAttribute(bool restricted, params object[] choices)
        {
            this.Restricted = restricted;
            // Arguments come in groups of three, name, value, description; six arguments make two
            // choices.
            if (choices.Length % 3 != 0)
            {
                throw new ArgumentException(
                    "Choices must be provided in form of triplets \"name\", value, \"description\"");
            }

            List<Choice> c = new List<Choice>();
            for (int i = 0; i < choices.Length; i += 3)
            {
                // A null name or description throws NullReferenceException here.
                c.Add(new Choice(choices[i].ToString(), choices[i + 1], choices[i + 2].ToString()));
            }
            this.Choices = c.AsReadOnly();
        }

        /// <summary>
        /// Check wether a Value is the same as one from the Choice list.
        /// </summary>
        /// <param name="containerType">Type of the container.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="value">The value.</param>
        /// <param name="dontThrow">Don't throw an exception</param>
        /// <returns>
        ///   <c>true</c> if the value is valid; otherwise, <c>false</c>.
        /// </returns>
        public bool Validate(Type containerType, string propertyName, object value, bool dontThrow)
        {
            if (!this.Restricted)
            {
                return true;
            }

            // Values are compared as invariant-culture strings, so 5, 5L and "5" all match a
            // choice of 5, while 5.0 gives "5" and matches too.
            var needed = Convert.ToString(value, CultureInfo.InvariantCulture);
            foreach (var ch in this.Choices)
            {
                var current = Convert.ToString(ch.Value, CultureInfo.InvariantCulture);
                if (current == needed)
                {
                    return true;
                }
            }

            // With dontThrow false an unmatched value throws SchemaValidationException; otherwise
            // false is returned.
            if (!dontThrow)
                throw new SchemaValidationException("{0} value can not be {1}",
                    SchemaValidationException.GetPropertyDisplayName(containerType, propertyName), value);
            return false;
        }
    }
}

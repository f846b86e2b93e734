using System;
using System.ComponentModel;
using System.Reflection;

namespace Ixlevik.RpFramework.Metaschema
{
    /// <summary>
    /// Schema-related exception.
    /// </summary>
    public class SchemaValidationException : Exception
    {
        /// <summary>
        /// Stays null when the format-string constructor is used, so CorrectValue can be null.
        /// </summary>
        private object m_correctValue;          //!< Correct value that is to be restored.

        /// <summary>
        /// Create an exception with the given formatted message.
        /// </summary>
        /// <param name="format">Format string</param>
        public SchemaValidationException(string format, params object[] args) : base(String.Format(format, args)) {}

        /// <summary>
        /// Create an exception with the given message and correct value.
        /// </summary>
        /// <param name="correctValue">Correct value that is to be restored</param>
        /// <param name="msg">Message</param>
        public SchemaValidationException(object correctValue, string msg) : base(msg)
        {
            m_correctValue = correctValue;
        }

        /// <summary>
        /// Get the correct value that is to be restored.
        /// </summary>
        /// <value>Correct value</value>
        public object CorrectValue { get { return m_correctValue; } }

        /// <summary>
        /// Builds "&lt;container&gt; &lt;property&gt;". A type PumpSkeleton with no DisplayName and
        /// a property Rate without one gives "Pump Rate". containerType must not be null.
        /// </summary>
        public static string GetPropertyDisplayName(Type containerType, string propertyName)
        {
			string containerName = containerType.Name;
			DisplayNameAttribute attr = Attribute.GetCustomAttribute(containerType, typeof(DisplayNameAttribute)) as DisplayNameAttribute;
			if (attr != null)
			{
				containerName = attr.DisplayName;
			}
			else
			{
				// Removes every "Skeleton", not only a trailing one.
				containerName = containerName.Replace("Skeleton", "");
			}

            // An unknown property name, or one without DisplayName, is used as passed.
            PropertyInfo property = containerType.GetProperty(propertyName);
            if (property != null)
            {
                DisplayNameAttribute nameAttr = Attribute.GetCustomAttribute(property, typeof(DisplayNameAttribute)) as DisplayNameAttribute;
                if (nameAttr != null)
                {
                    propertyName = nameAttr.DisplayName;
                }
            }
            
            return (containerName + " " + propertyName);
        }
    }
}

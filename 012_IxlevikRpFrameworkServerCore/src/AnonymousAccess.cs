/*
 * Reads and writes this object's public instance properties by name through reflection, but only
 * properties marked with the SerializableProperty attribute. Each typed getter goes through
 * getPropertyValue, which checks the attribute and checks that the requested type can hold the
 * property's declared type. Each setter goes through setPropertyValue, which checks existence and
 * the attribute but not the type. Any failure there is logged and rethrown. String and enum access
 * work from the property's current runtime value rather than a fixed type.
 */
using System;
using System.Reflection;
using Ixlevik.RpFramework.Metaschema;

namespace Ixlevik.RpFramework.Server.Core
{
    public abstract class AnonymousAccess : WriteLockable
    {
        #region Whack-a-mole getter/setters

        /// <summary>
        /// The cast cannot fail once getPropertyValue passes, because the declared property type
        /// must equal or derive from the requested list type.
        /// </summary>
        internal PropertyIntList GetIntList(string i_xref)
        {
            return (PropertyIntList)getPropertyValue(i_xref, typeof(PropertyIntList));
        }

        internal PropertyDoubleList GetDoubleList(string i_xref)
        {
            return (PropertyDoubleList)getPropertyValue(i_xref, typeof(PropertyDoubleList));
        }

        internal PropertyStringList GetStringList(string i_xref)
        {
            return (PropertyStringList)getPropertyValue(i_xref, typeof(PropertyStringList));
        }

        internal PropertyObjectList GetObjectList(string i_xref)
        {
            return (PropertyObjectList)getPropertyValue(i_xref, typeof(PropertyObjectList));
        }

        internal long GetInt(string i_xref)
        {
            return (long)getPropertyValue(i_xref, typeof(long));
        }

        internal void SetInt(string i_xref, long i_value)
        {
            setPropertyValue(i_xref, i_value, typeof(long));
        }

        internal long GetEnum(string i_xref)
        {
            // Any enum-typed property passes the check, since typeof(Enum) is assignable from
            // every enum type.
            Enum e = (Enum)getPropertyValue(i_xref, typeof(Enum));
            // Format "d" yields the underlying number as text: a member with value 3 gives "3",
            // which parses to 3.
            string s = e.ToString("d");
            return long.Parse(s);
        }

        internal void SetEnum(string i_xref, long i_value)
        {
            // The current value is read only to learn the concrete enum type. Enum.ToObject does
            // not check that the number is a defined member, so 99 is stored even if no member has
            // that value.
            Enum e = (Enum)getPropertyValue(i_xref, typeof(Enum));
            Enum v = (Enum)Enum.ToObject(e.GetType(), i_value);
            setPropertyValue(i_xref, v, e.GetType());
        }

        internal bool GetBoolean(string i_xref)
        {
            return (bool)getPropertyValue(i_xref, typeof(bool));
        }

        internal void SetBoolean(string i_xref, bool i_value)
        {
            setPropertyValue(i_xref, i_value, typeof(bool));
        }

        internal double GetDouble(string i_xref)
        {
            return (double)getPropertyValue(i_xref, typeof(double));
        }

        internal void SetDouble(string i_xref, double i_value)
        {
            setPropertyValue(i_xref, i_value, typeof(double));
        }

        internal string GetString(string i_xref)
        {
            // A null type skips the type check, so any attributed property is accepted and
            // converted. A null value comes back as null.
            return (string)Convert.ChangeType(getPropertyValue(i_xref, null), typeof(string));
        }

        internal void SetString(string i_xref, string i_value)
        {
            // The text is converted to the current value's runtime type using the current culture,
            // so "3.5" becomes a double only where '.' is the decimal separator. A null current
            // value makes o.GetType() throw.
            object o = getPropertyValue(i_xref, null);
            setPropertyValue(i_xref, Convert.ChangeType(i_value, o.GetType()), o.GetType());
        }

        internal ServerObjectBase GetObject(string i_xref)
        {
            return (ServerObjectBase)getPropertyValue(i_xref, typeof(ServerObjectBase));
        }

        internal void SetObject(string i_xref, ServerObjectBase i_value)
        {
            setPropertyValue(i_xref, i_value, typeof(ServerObjectBase));
        }

        #endregion

        #region Private Methods

        object getPropertyValue(string i_xref, Type i_type)
        {
            object o = null;
            // Only public instance properties of the runtime type are found. A non-public or
            // unattributed property is reported the same way as a missing one.
            PropertyInfo p = this.GetType().GetProperty(i_xref, BindingFlags.Public | BindingFlags.Instance);
            if ((p != null) && (Attribute.GetCustomAttribute(p, typeof(SerializableProperty)) != null))
            {
                // Direction matters: asking for long on an int property fails, because long is not
                // assignable from int.
                if (i_type == null || i_type.IsAssignableFrom(p.PropertyType))
                {
                    o = p.GetValue(this, null);
                }
                else
                {
                    throw new ServerException("Valdelin.TestServer.BadPropertyType", i_xref, i_type.Name);
                }
            }
            else
            {
                throw new ServerException("Valdelin.TestServer.UnknownProperty", i_xref);
            }

            return o;
        }

        void setPropertyValue(string i_xref, object i_value, Type i_type)
        {
            try
            {
                PropertyInfo p = this.GetType().GetProperty(i_xref, BindingFlags.Public | BindingFlags.Instance);
                if ((p != null) && (Attribute.GetCustomAttribute(p, typeof(SerializableProperty)) != null))
                {
                    // No type check is made here. A value of the wrong type, or a property without
                    // a setter, makes SetValue throw inside the try.
                    p.SetValue(this, i_value, null);
                }
                else
                {
                    throw new ServerException("Valdelin.TestServer.UnknownProperty", i_xref);
                }
            }
            catch (Exception e)
            {
                // Every failure is logged before rethrowing, including the UnknownProperty
                // exception raised above.
                Log.Error(e);
                throw e;
            }
        }

        #endregion
    }
}

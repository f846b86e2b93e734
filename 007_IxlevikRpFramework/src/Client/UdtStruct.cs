/*
 * Compares, hashes and copies IDL struct values by reflecting over the instance fields of the
 * runtime type, so derived structs need no per-field code. Equals and GetHashCode walk the same
 * field list and treat arrays element by element, which keeps equal structs hashing alike. Clone
 * builds a fresh instance of the same type and fills each field in turn.
 */
using System;
using System.Reflection;

namespace Ixlevik.RpFramework.Client
{
  /// <summary>
  /// Base class for all IDL structs
  /// </summary>
  public class UdtStruct : ICloneable
  {
    public const int   kVersion = 1;
    /// <summary>
    /// Starts at kVersion; TransactionContext.setVersionInfo assigns server class versions through
    /// a static field of this name when it finds one on the type.
    /// </summary>
    protected static int ms_serverClassVersion = kVersion;

    #region ICloneable Members
    public override bool Equals(object i_other)
    {
      bool equal = false;

      // Exact runtime types must match, so a base struct never equals a derived one even when
      // shared fields agree.
      if (i_other != null && i_other.GetType().Equals(this.GetType()))
      {
        equal = true;
        Type _t = this.GetType();

        FieldInfo[] _fi = _t.GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);

        foreach (FieldInfo _f in _fi)
        {
          object value = _f.GetValue(this);
          object otherValue = _f.GetValue(i_other);

          // Arrays go through equal() because Object.Equals on two arrays compares references
          // only.
          if ((value is Array) && (otherValue is Array))
          {
            if (this.equal((Array)value, (Array)otherValue))
            {
              continue;
            }
            else
            {
              equal = false;
              break;
            }
          }
          else
          {
            if (!Object.Equals(value, otherValue))
            {
              equal = false;
              break;
            }
          }
        }
      }
      return equal;
    }

    private bool equal(Array i_a, Array i_b)
    {
      if (i_a.Length == i_b.Length)
      {
        for (int i = 0; i < i_a.Length; i++)
        {
          object value = i_a.GetValue(i);
          object otherValue = i_b.GetValue(i);
          if (!Object.Equals(value, otherValue))
          {
            return false;
          }
        }

        return true;
      }
      else
      {
        return false;
      }
    }

    public override int GetHashCode()
    {
      // The hash is derived from the runtime type and the same fields that Equals compares.
      Type _t = this.GetType();
      // Seeding with the type hash and folding in each field keeps the result consistent with
      // Equals; for one int field of 2 the hash is typeHash*31+2.
      int hash = _t.GetHashCode();

      FieldInfo[] _fi = _t.GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);

      foreach (FieldInfo _f in _fi)
      {
        object value = _f.GetValue(this);
        if (value is Array)
        {
          foreach (object element in (Array)value)
          {
            hash = unchecked(hash * 31 + (element == null ? 0 : element.GetHashCode()));
          }
        }
        else
        {
          hash = unchecked(hash * 31 + (value == null ? 0 : value.GetHashCode()));
        }
      }
      return hash;
    }

    public object Clone()
    {
      // Needs a parameterless constructor on the runtime type.
      UdtStruct _newStruct = (UdtStruct)System.Activator.CreateInstance(this.GetType());
      Type _t = this.GetType();

      FieldInfo[] _fi = _t.GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
     
      foreach (FieldInfo _f in _fi)
      {
        object value = _f.GetValue(this);
        // ICloneable fields, arrays included, get their own Clone; other values are copied as they
        // are.
        if (value is ICloneable)
        {
          object clonedValue = ((ICloneable)value).Clone();
          _f.SetValue(_newStruct, clonedValue);
        }
        else
        {
          _f.SetValue(_newStruct, value);
        } 
      }

      return _newStruct;
    }
    #endregion
  }
}

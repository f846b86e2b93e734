using System;
using System.Collections;
using System.Collections.Generic;
using Ixlevik.RpFramework;

namespace Ixlevik.RpFramework.Client
{
  /// <summary>
  /// Base class for all List IDL types
  /// </summary>
  public class UdtList : ArrayList
  {
    public UdtList()
    {
      // Always throws; only the generic UdtList<T> is usable.
      throw new NotSupportedException("Ixlevik.RpFramework.Client.UdtList is old class and not supported any more");
    }
  }

  /// <summary>
  /// Generic UDT list.  Should look exactly the same as List<T>.
  /// </summary>
  /// <typeparam name="T">Type that UdtList holds.</typeparam>
  public class UdtList<T> : List<T>, ICloneable
  {
    public UdtList() { }
    public UdtList(IEnumerable<T> collection) : base(collection) { }
    public object Clone()
    {
      // Clone creates the runtime type, so derived lists need a parameterless constructor.
      // ICloneable elements are cloned; other elements are copied by reference.
      UdtList<T> result = (UdtList<T>)Activator.CreateInstance(this.GetType());
      foreach (T element in this)
      {
        if (element is ICloneable)
        {
          result.Add((T)((ICloneable)element).Clone());
        }
        else
        {
          result.Add(element);
        }
      }

      return result;
    }

    public override int GetHashCode()
    {
      // The hash is derived from the elements in order, matching Equals.
      int hash = 17;
      foreach (T element in this)
        hash = unchecked(hash * 31 + (element == null ? 0 : element.GetHashCode()));
      return hash;
    }

    public override bool Equals(object i_other)
    {
      // Any UdtList<T>, including a derived type, is equal when it holds Object.Equals elements in
      // the same order.
      UdtList<T> otherList = i_other as UdtList<T>;
      bool equal = false;

      if (otherList == null)
        return equal;

      if (otherList.Count != Count)
        return equal;

      equal = true;
      for (int i = 0; i < Count; i++)
      {
        if (!Object.Equals(otherList[i], base[i]))
        {
          equal = false;
          break;
        }
      }

      return equal;
    }
  }
}

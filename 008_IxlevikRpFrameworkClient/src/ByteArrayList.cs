using System;
using System.Collections;

namespace Ixlevik.RpFramework.Client
{

  /// <summary>
  /// A list of bytes.
  /// </summary>
  public class ByteArrayList : CollectionBase, ICloneable
  {

    /// <summary>
    /// Initializes a new instance of the <see cref="ByteArrayList"/> class.
    /// </summary>
    public ByteArrayList() : base() {}

    /// <summary>
    /// Gets or sets the <see cref="byte"/> at the specified postion.
    /// </summary>
    public byte this[int i_index] {
      // InnerList stores boxed bytes, so unboxing fails with an InvalidCastException if anything
      // other than a byte was stored through the non-generic IList surface.
      get { return (byte)InnerList[i_index]; }
      set { InnerList[i_index] = value; }
    }

    /// <summary>
    /// Adds the specified bye to the list.
    /// </summary>
    public int Add(byte i_value) {
      return InnerList.Add(i_value);
    }

    /// <summary>
    /// Inserts the specified byte in the list at the specified position.
    /// </summary>
    public void Insert(int i_index, byte i_value) {
      InnerList.Insert(i_index, i_value);
    }

    /// <summary>
    /// Gets the byte from the list at the specified position.
    /// </summary>
    public byte Get(int i_index) {
      return (byte)InnerList[i_index];
    }

    /// <summary>
    /// Copies this list to an array.
    /// </summary>
    public byte[] ToArray() {
      // ToArray(typeof(byte)) copies into a fresh byte array, so later changes to the list never
      // show up in the result.
      return (byte[])InnerList.ToArray(typeof(byte));
    }

    /// <summary>
    /// Copies the list to the specified array.
    /// </summary>
    public void CopyTo(byte[] i_array) {
      InnerList.CopyTo(i_array);
    }

    /// <summary>
    /// Copies the list starting at the specified index to the specified array.
    /// </summary>
    public void CopyTo(byte[] i_array, int i_start) {
      InnerList.CopyTo(i_array, i_start);
    }

    /// <summary>
    /// Copies the specified part of this list to the specified array.
    /// </summary>
    public void CopyTo(int i_from, byte[] i_array, int i_start, int i_count) {
      InnerList.CopyTo(i_from, i_array, i_start, i_count);
    }

    /// <summary>
    /// Appends an array at the end of the list.
    /// </summary>
    public void AddRange(byte[] i_array) {
      InnerList.AddRange(i_array);
    }

    /// <summary>
    /// Appends the specified list at the end of this list.
    /// </summary>
    public void AddRange(ByteArrayList i_list) {
      // The other list's boxed values are added directly; because bytes are value types, the two
      // lists still never share state.
      InnerList.AddRange(i_list.InnerList);
    }

    /// <summary>
    /// Inserts array at the specified position in this list.
    /// </summary>
    public void InsertRange(int i_index, byte[] i_array) {
      InnerList.InsertRange(i_index, i_array);
    }

    /// <summary>
    /// Inserts the specified list at the specified position in this list.
    /// </summary>
    public void InsertRange(int i_index, ByteArrayList i_list) {
      InnerList.InsertRange(i_index, i_list.InnerList);
    }

    /// <summary>
    /// Performs a shallow comparison of this object with the specified one.
    /// </summary>
    public override bool Equals(object i_other) {
      // Equality is element by element, so two distinct lists holding the same bytes in the same
      // order are equal, and a null or non-list argument gives false.
      bool result = false;

      if (i_other is ByteArrayList) {
        ByteArrayList otherList = (ByteArrayList)i_other;
        if (otherList.Count == Count) {
          result = true;
          for (int i = 0; i < Count; i++) {
            if (otherList[i] != this[i]) {
              result = false; break;
            }
          }
        }
      }

      return result;
    }

    /// <summary>
    /// Returns the hashcode.
    /// </summary>
    public override int GetHashCode() {
      // The hash comes from the object's identity, not its contents, so two lists that are Equals
      // can hash differently; do not use them as dictionary keys expecting content matching.
      return base.GetHashCode();
    }


    #region ICloneable Members

    /// <summary>
    /// Clones this object.
    /// </summary>
    /// <returns>A clone of this object.</returns>
    public object Clone() {
      // The clone is built with AddRange over the boxed values, so it gets its own backing list
      // with the same contents.
      ByteArrayList result = new ByteArrayList();
      result.AddRange(this);
      return result;
    }

    #endregion
  }
}

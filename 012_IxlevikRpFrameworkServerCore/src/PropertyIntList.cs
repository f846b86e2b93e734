/*
 * Exposes a server object's list of 64-bit integers as a non-generic IList whose entries are all
 * boxed Int64. Each member locks the owning container's SyncRoot. Each mutator asks the current
 * ExecContext for write permission on the container, changes m_list, records the container as
 * changed, and signals the property by name. Unlike PropertyDouble, list edits run no validation
 * and raise no value-changing or value-change events.
 */
using System;
using System.Collections.Generic;
using Ixlevik.RpFramework.Metaschema;
using System.Collections;
using System.Diagnostics;

namespace Ixlevik.RpFramework.Server.Core
{
    /// <summary>
    /// the property class for lists of 64bit integers
    /// </summary>
    [DebuggerDisplay(@"\{{m_value}\}")]
    public class PropertyIntList : PropertyBase, IList
    {
        /// <summary>
        /// the current value
        /// </summary>
        internal ArrayList m_list = new ArrayList();

        /// <summary>
        /// The property constructor
        /// </summary>
        /// <param name="parent">the object owning the property</param>
        /// <param name="name">the name of the property</param>
        public PropertyIntList(ServerObjectBase parent, String name)
            : base(parent, name)
        {
        }

        /// <see cref="!:PropertyBase.Dispose"/>
        public override void Dispose()
        {
            // Clears the entries directly, with no lock, no permission check and no change signal.
            m_list.Clear();
        }

        /// <see cref="o:IList.Value"/>
        public virtual PropertyIntList Value
        {
            get
            {
                // The list property's value is the property object itself, so callers edit the
                // list in place through it.
                return this;
            }
        }

        #region IList Members

        /// <see cref="o:IList.IsReadOnly"/>
        public bool IsReadOnly
        {
            get { return false; }
        }
        /// <see cref="o:IList.this[int]"/>
        public Int64 this[int index]
        {
            get
            {
                using (new Lock(Container.SyncRoot))
                {
                    // Entries are stored as boxed Int64; the IList Object members convert them.
                    return (Int64)m_list[index];
                }
            }
            set
            {
                using (Lock l = new Lock(Container.SyncRoot))
                {
                    // The permission check runs before the change, so anything it raises leaves
                    // m_list as it was. An index outside 0..Count-1 makes ArrayList throw after
                    // the check but before the container is recorded as changed.
                    ExecContext ctx = ExecContext.CurrentContext;
                    ctx.CheckWritePermission(Container);
                    m_list[index] = value;
                    ctx.AddChangedObject(Container);
                    Container.SignalPropertyChanged(Name);
                }
            }
        }

        /// <see cref="o:IList.this[int]"/>
        Object IList.this[int index]
        {
            get
            {
                using (new Lock(Container.SyncRoot))
                {
                    return m_list[index];
                }
            }
            set
            {
                using (Lock l = new Lock(Container.SyncRoot))
                {
                    ExecContext ctx = ExecContext.CurrentContext;
                    ctx.CheckWritePermission(Container);
                    // Convert.ToInt64 keeps every entry an Int64: a boxed Int32 7 and the string
                    // "7" both become 7L, and null becomes 0. A value that cannot convert throws
                    // before the list is touched.
                    m_list[index] = Convert.ToInt64(value);
                    ctx.AddChangedObject(Container);
                    Container.SignalPropertyChanged(Name);
                }
            }
        }

        /// <see cref="o:IList.RemoveAt"/>
        public void RemoveAt(int index)
        {
            using (Lock l = new Lock(Container.SyncRoot))
            {
                ExecContext ctx = ExecContext.CurrentContext;
                ctx.CheckWritePermission(Container);
                m_list.RemoveAt(index);
                ctx.AddChangedObject(Container);
                Container.SignalPropertyChanged(Name);
            }
        }

        /// <see cref="o:IList.Insert"/>
        public void Insert(int index, Int64 value)
        {
            using (Lock l = new Lock(Container.SyncRoot))
            {
                ExecContext ctx = ExecContext.CurrentContext;
                ctx.CheckWritePermission(Container);
                // The index may equal Count, which appends: on a list of 2 entries, Insert(2, 9)
                // puts 9 at index 2.
                m_list.Insert(index, value);
                ctx.AddChangedObject(Container);
                Container.SignalPropertyChanged(Name);
            }
        }

        /// <see cref="o:IList.Insert"/>
        void IList.Insert(int index, Object value)
        {
            using (Lock l = new Lock(Container.SyncRoot))
            {
                ExecContext ctx = ExecContext.CurrentContext;
                ctx.CheckWritePermission(Container);
                m_list.Insert(index, Convert.ToInt64(value));
                ctx.AddChangedObject(Container);
                Container.SignalPropertyChanged(Name);
            }
        }

        /// <see cref="o:IList.Remove"/>
        public void Remove(Object value)
        {
            using (Lock l = new Lock(Container.SyncRoot))
            {
                ExecContext ctx = ExecContext.CurrentContext;
                ctx.CheckWritePermission(Container);
                // ArrayList matches by Equals, so only a boxed Int64 finds an entry; an Int32 5
                // does not equal an Int64 5. With no match nothing is removed, but the container
                // is still recorded as changed and signalled.
                m_list.Remove(value);
                ctx.AddChangedObject(Container);
                Container.SignalPropertyChanged(Name);
            }
        }

        /// <see cref="o:IList.Contains"/>
        public bool Contains(Object value)
        {
            using (new Lock(Container.SyncRoot))
            {
                // Uses the same Equals matching as Remove, so only an Int64 argument can find a
                // stored value.
                return m_list.Contains(value);
            }
        }

        /// <see cref="o:IList.Clear"/>
        public void Clear()
        {
            using (Lock l = new Lock(Container.SyncRoot))
            {
                ExecContext ctx = ExecContext.CurrentContext;
                ctx.CheckWritePermission(Container);
                m_list.Clear();
                ctx.AddChangedObject(Container);
                Container.SignalPropertyChanged(Name);
            }
        }

        /// <see cref="o:IList.IndexOf"/>
        public int IndexOf(Object value)
        {
            using (new Lock(Container.SyncRoot))
            {
                // Returns -1 when no entry equals value, using the same Int64 matching.
                return m_list.IndexOf(value);
            }
        }

        /// <see cref="o:IList.Add"/>
        Int32 System.Collections.IList.Add(Object value)
        {
            int newIndex;
            using (Lock l = new Lock(Container.SyncRoot))
            {
                ExecContext ctx = ExecContext.CurrentContext;
                ctx.CheckWritePermission(Container);
                m_list.Add(Convert.ToInt64(value));
                ctx.AddChangedObject(Container);
                Container.SignalPropertyChanged(Name);
                // The new entry is last, so its index is Count minus one: appending to 3 entries
                // gives Count 4 and returns 3.
                newIndex = this.Count - 1;
            }
            return newIndex;
        }

        /// <see cref="o:IList.Add"/>
        public int Add(Int64 value)
        {
            int newIndex;
            using (Lock l = new Lock(Container.SyncRoot))
            {
                ExecContext ctx = ExecContext.CurrentContext;
                ctx.CheckWritePermission(Container);
                m_list.Add(value);
                ctx.AddChangedObject(Container);
                Container.SignalPropertyChanged(Name);
                // Computes the returned index the same way as the IList overload.
                newIndex = this.Count - 1;
            }
            return newIndex;
        }

        /// <see cref="o:IList.IsFixedSize"/>
        public bool IsFixedSize
        {
            get { return false; }
        }
        #endregion

        #region ICollection Members

        /// <see cref="o:ICollection.IsSynchronized"/>
        public bool IsSynchronized
        {
            // Reports true because every member locks the container's SyncRoot, the same object
            // the SyncRoot property returns.
            get { return true; }
        }

        /// <see cref="o:ICollection.Count"/>
        public int Count
        {
            get
            {
                using (new Lock(Container.SyncRoot))
                {
                    return m_list.Count;
                }
            }
        }

        /// <see cref="o:ICollection.CopyTo"/>
        public void CopyTo(Array array, int index)
        {
            using (new Lock(Container.SyncRoot))
            {
                m_list.CopyTo(array, index);
            }
        }

        /// <see cref="o:ICollection.SyncRoot"/>
        public object SyncRoot
        {
            get { return Container.SyncRoot; }
        }

        #endregion

        #region IEnumerable Members

        /// <see cref="o:IEnumerable.GetEnumerator"/>
        public IEnumerator GetEnumerator()
        {
            // Returns m_list's enumerator directly, outside the container lock. An ArrayList
            // enumerator throws InvalidOperationException on its next move once the list has
            // changed.
            return m_list.GetEnumerator();
        }

        #endregion

    }
}

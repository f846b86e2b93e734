/*
 * Exposes a server object's list of strings as a non-generic IList, with the same locking and
 * change reporting as the integer list. Each member locks the container's SyncRoot. Each mutator
 * checks write permission through the current ExecContext, edits m_list, records the container as
 * changed, and signals the property by name. The class also carries a ListChanged event, which is
 * raised only through FireListChangedEvent; none of the list mutators here call it. Entries are
 * strings or null.
 */
using System;
using System.Collections.Generic;
using Ixlevik.RpFramework.Metaschema;
using System.Collections;
using System.Diagnostics;
using System.ComponentModel;

namespace Ixlevik.RpFramework.Server.Core
{
    /// <summary>
    /// the property class for a list of strings
    /// </summary>
    [DebuggerDisplay(@"\{{m_value}\}")]
    public class PropertyStringList : PropertyBase, IList
    {
        /// <summary>
        /// Raised when the list has changed
        /// </summary>
        public event ListChangedEventHandler ListChanged;

        /// <summary>
        /// the current value
        /// </summary>
        internal ArrayList m_list = new ArrayList();

        /// <summary>
        /// The property constructor
        /// </summary>
        /// <param name="parent">the object owning the property</param>
        /// <param name="name">the name of the property</param>
        public PropertyStringList(ServerObjectBase parent, String name)
            : base(parent, name)
        {
        }

        /// <summary>
        /// Internal method to invoke the ListChanged event
        /// The channel write lock of the current context is released
        /// while the handlers run and restored afterwards
        /// </summary>
        /// <param name="e">the list changed event</param>
        public void FireListChangedEvent(ListChangedEventArgs e)
        {
            // When no handler is subscribed, nothing happens and the channel write lock is left as
            // it is.
            if (ListChanged != null)
            {
                ExecContext context = ExecContext.CurrentContext;
                // The flag is saved so it is cleared only while the handlers run and set back only
                // if it was set before. A context whose flag was already false stays false.
                bool keepChannelWriteLock = context.ChannelWriteLock;
                if (keepChannelWriteLock)
                    context.ChannelWriteLock = false;
                // Handlers run synchronously, before the flag is restored.
                ListChanged(this, e);
                if (keepChannelWriteLock)
                    context.ChannelWriteLock = true;
            }
        }

        /// <see cref="!:PropertyBase.Dispose"/>
        public override void Dispose()
        {
            // Clears the entries directly, with no lock, no permission check, no change signal and
            // no ListChanged event.
            m_list.Clear();
        }

        /// <see cref="o:IList.Value"/>
        public virtual PropertyStringList Value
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
        public String this[int index]
        {
            get
            {
                using (new Lock(Container.SyncRoot))
                {
                    // This cast cannot fail on a stored entry, because every write path here
                    // stores a String or null.
                    return (String)m_list[index];
                }
            }
            set
            {
                using (Lock l = new Lock(Container.SyncRoot))
                {
                    // The permission check comes before the change, so anything it raises leaves
                    // m_list as it was. An out-of-range index makes ArrayList throw before the
                    // container is recorded as changed.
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
                    // The cast accepts null and any string. Any other object throws
                    // InvalidCastException before the list changes.
                    m_list[index] = (String)value;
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
        public void Insert(int index, String value)
        {
            using (Lock l = new Lock(Container.SyncRoot))
            {
                ExecContext ctx = ExecContext.CurrentContext;
                ctx.CheckWritePermission(Container);
                // The index may equal Count to append: Insert(2, "c") on ["a","b"] gives
                // ["a","b","c"].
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
                // Uses the same String cast as the indexer, so a non-string value throws before
                // anything is inserted.
                m_list.Insert(index, (String)value);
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
                // ArrayList removes only the first entry equal to value, so Remove("a") on
                // ["a","b","a"] leaves ["b","a"]. With no match nothing is removed, but the
                // container is still recorded as changed and signalled.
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
                // Matching uses Equals, so strings compare by content, and null is found when a
                // null entry was stored.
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
                // Returns the index of the first matching entry, or -1 when nothing matches.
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
                // A non-string value throws InvalidCastException here, before anything is added or
                // reported.
                m_list.Add((String)value);
                ctx.AddChangedObject(Container);
                Container.SignalPropertyChanged(Name);
                // The appended entry is last, so its index is Count minus one: adding to 3 entries
                // gives Count 4 and returns 3.
                newIndex = this.Count - 1;
            }
            return newIndex;
        }

        /// <see cref="o:IList.Add"/>
        public int Add(String value)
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

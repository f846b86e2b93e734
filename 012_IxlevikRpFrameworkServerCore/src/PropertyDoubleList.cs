using System;
using System.Collections.Generic;
using System.Collections;
using Ixlevik.RpFramework.Metaschema;

namespace Ixlevik.RpFramework.Server.Core
{
	public class PropertyDoubleList : PropertyBase, IList
	{
        /// <summary>
        /// Holds only boxed doubles, because every path that stores a value stores a double or
        /// converts to one.
        /// </summary>
        internal ArrayList m_list = new ArrayList();

        public PropertyDoubleList(ServerObjectBase parent, string name) : base(parent, name) { }

        /// <summary>
        /// Clears the list directly, with no permission check, change record or signal.
        /// </summary>
        public override void Dispose()
        {
            this.m_list.Clear();
        }
		
        /// <summary>
        /// Returns this instance, so the list itself serves as the property value.
        /// </summary>
        public virtual PropertyDoubleList Value
        {
            get
            {
                return this;
            }
        }

        #region IList Members

        public bool IsReadOnly
        {
            get 
            {
                return false;
            }
        }

        public double this[int index]
        {
            get
            {
                using (new Lock(Container.SyncRoot))
                {
                    // The stored boxed double is unboxed; an index out of range throws from
                    // ArrayList.
                    return (double)m_list[index];
                }
            }
            set
            {
                using (new Lock(Container.SyncRoot))
                {
                    ExecContext ec = ExecContext.CurrentContext;
                    // The permission check runs before the change, so a refused write leaves the
                    // list as it was.
                    ec.CheckWritePermission(Container);
                    m_list[index] = value;
                    ec.AddChangedObject(Container);
                    Container.SignalPropertyChanged(this.Name);
                }
            }
        }

        object IList.this[int index]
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
                using (new Lock(Container.SyncRoot))
                {
                    ExecContext ec = ExecContext.CurrentContext;
                    ec.CheckWritePermission(Container);
                    m_list[index] = Convert.ToDouble(value);
                    ec.AddChangedObject(Container);
                    Container.SignalPropertyChanged(this.Name);
                }
            }
        }

        public void RemoveAt(int index)
        {
            using (new Lock(Container.SyncRoot))
            {
                ExecContext ec = ExecContext.CurrentContext;
                ec.CheckWritePermission(Container);
                m_list.RemoveAt(index);
                ec.AddChangedObject(Container);
                Container.SignalPropertyChanged(this.Name);
            }
        }

        public void Insert(int index, double value)
        {
            using (new Lock(Container.SyncRoot))
            {
                ExecContext ec = ExecContext.CurrentContext;
                ec.CheckWritePermission(Container);
                m_list.Insert(index, value);
                ec.AddChangedObject(Container);
                Container.SignalPropertyChanged(this.Name);
            }
        }

        void IList.Insert(int index, object value)
        {
           using (new Lock(Container.SyncRoot))
            {
                ExecContext ec = ExecContext.CurrentContext;
                ec.CheckWritePermission(Container);
                m_list.Insert(index, Convert.ToDouble(value));
                ec.AddChangedObject(Container);
                Container.SignalPropertyChanged(this.Name);
            }
        }

        /// <summary>
        /// Matching uses Equals, so a boxed int 2 does not match a stored 2.0 and nothing is
        /// removed. The container is still recorded as changed and the change is still signalled.
        /// </summary>
        public void Remove(object value)
        {
             using (new Lock(Container.SyncRoot))
            {
                ExecContext ec = ExecContext.CurrentContext;
                ec.CheckWritePermission(Container);
                m_list.Remove(value);
                ec.AddChangedObject(Container);
                Container.SignalPropertyChanged(this.Name);
            }
        }

        /// <summary>
        /// The same Equals matching applies, so Contains(2) is false while Contains(2.0) is true.
        /// </summary>
        public bool Contains(object value)
        {
            using (new Lock(Container.SyncRoot))
            {
                return m_list.Contains(value);
            }
        }

        public void Clear()
        {
            using (new Lock(Container.SyncRoot))
            {
                ExecContext ec = ExecContext.CurrentContext;
                ec.CheckWritePermission(Container);
                m_list.Clear();
                ec.AddChangedObject(Container);
                Container.SignalPropertyChanged(this.Name);
            }
        }

        public int IndexOf(object value)
        {
            using (new Lock(Container.SyncRoot))
            {
                // Returns -1 when no element matches, using the same type-sensitive Equals as
                // Contains.
                return m_list.IndexOf(value);
            }
        }

        int IList.Add(object value)
        {
            int newIndex;
            using (new Lock(this.Container.SyncRoot))
            {
                ExecContext ec = ExecContext.CurrentContext;
                ec.CheckWritePermission(this.Container);
                this.m_list.Add(Convert.ToDouble(value));
                ec.AddChangedObject(this.Container);
                Container.SignalPropertyChanged(this.Name);
                // The new item is the last one, so its index is Count minus one; adding to a list
                // of 3 items returns 3.
                newIndex = Count - 1;
            }
            return newIndex;
        }

        public int Add(double value)
        {
            int newIndex;
            using (new Lock(this.Container.SyncRoot))
            {
                ExecContext ec = ExecContext.CurrentContext;
                ec.CheckWritePermission(this.Container);
                this.m_list.Add(value);
                ec.AddChangedObject(this.Container);
                Container.SignalPropertyChanged(this.Name);
                newIndex = Count - 1;
            }
            return newIndex;
        }

        public bool IsFixedSize
        {
            get
            {
                return false;
            }
        }

        #endregion

        #region ICollection Members

        /// <summary>
        /// Reports true because each member takes the container's lock.
        /// </summary>
        public bool IsSynchronized
        {
            get 
            {
                return true;
            }
        }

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

        public void CopyTo(Array array, int index)
        {
            using (new Lock(Container.SyncRoot))
            {
                m_list.CopyTo(array, index);
            }
        }

        /// <summary>
        /// This is the container's lock object, so callers that lock it are serialized with the
        /// members of this list.
        /// </summary>
        public object SyncRoot
        {
            get 
            {
                return Container.SyncRoot;
            }
        }

        #endregion

        #region IEnumerable Members

        public IEnumerator GetEnumerator()
        {
            using (new Lock(Container.SyncRoot))
            {
                // The lock covers only the creation of the enumerator; the iteration itself runs
                // outside it.
                return m_list.GetEnumerator();
            }
        }

        #endregion
    }
}

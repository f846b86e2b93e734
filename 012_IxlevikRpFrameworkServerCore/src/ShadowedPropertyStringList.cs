/*
 * Keeps a separate PropertyStringList copy that Value returns while the owning XPShadowedObject
 * reports NeedToShadow. StartShadowing builds the copy from the live list, and StopShadowing
 * replaces the live contents with the copy's and discards it. All steps hold the container's
 * SyncRoot lock.
 */
using System.Xml.Schema;
using System.Xml.Serialization;

using System.Collections.Generic;

namespace Ixlevik.RpFramework.Server.Core
{
    public class ShadowedPropertyStringList : PropertyStringList, IShadowedProperty
    {
        private PropertyStringList m_shadow;

        public ShadowedPropertyStringList(ServerObjectBase parent, string name)
            : base(parent, name)
        {
        }

        public void StartShadowing()
        {
            using (new Lock(Container.SyncRoot))
            {
                m_shadow = new PropertyStringList(Container, Name);
                // Copying the string references is enough, since strings are immutable, and edits
                // to the shadow list leave the live list unchanged.
                m_shadow.m_list.AddRange(m_list);
            }
        }

        public void StopShadowing()
        {
            // Needs a prior StartShadowing, because m_shadow is dereferenced without a null check.
            using (new Lock(Container.SyncRoot))
            {
                // Clearing and refilling keeps the same live list instance, so its existing
                // holders see the committed contents.
                m_list.Clear();
                m_list.AddRange(m_shadow.m_list);
                m_shadow.m_list.Clear();
                m_shadow = null;
            }
        }

        #region PropertyStringList Members
        public override PropertyStringList Value
        {
            get
            {
                using (new Lock(this.Container.SyncRoot))
                {
                    if (ShadowedContainer.NeedToShadow)
                        return m_shadow;
                    return base.Value;
                }
            }
        }
        #endregion
        private XPShadowedObject ShadowedContainer
        {
            get
            {
                return Container as XPShadowedObject;
            }
        }
    }
}

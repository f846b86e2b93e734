/*
 * Keeps a second copy of a double-list property while its container is in a shadowing phase.
 * StartShadowing copies the current items into a separate list, the Value getter returns that copy
 * while the container's NeedToShadow is true, and StopShadowing copies the copy's items back into
 * the main list and drops it. Each step holds the container's SyncRoot lock, and StopShadowing
 * needs an earlier StartShadowing so that m_shadow is set.
 */
using System.Collections.Generic;
using Ixlevik.RpFramework.Metaschema;

namespace Ixlevik.RpFramework.Server.Core
{
    public class ShadowedPropertyDoubleList : PropertyDoubleList, IShadowedProperty
    {
        PropertyDoubleList m_shadow;
       
        public ShadowedPropertyDoubleList(ServerObjectBase parent, string name)
            : base(parent, name)
        {
        }

        public void StartShadowing()
        {
            using (new Lock(Container.SyncRoot))
            {              
                m_shadow = new PropertyDoubleList(Container, Name);
                // The shadow gets its own list holding the same items, so later changes to either
                // list leave the other's contents as they are.
                m_shadow.m_list.AddRange(m_list);
           
            }       
        }

        public void StopShadowing()
        {
            using (new Lock(Container.SyncRoot))
            {
              
                // The main list ends up with exactly the shadow's items, in the same order.
                m_list.Clear();
                m_list.AddRange(m_shadow.m_list);
                m_shadow.m_list.Clear();
                m_shadow = null;
            }            
        }

        public override PropertyDoubleList Value
        {
            get
            {
                using (new Lock(Container.SyncRoot))
                {
                    if (ShadowedContainer.NeedToShadow)
                        return m_shadow;

                    return base.Value;
                }
            }
        }

        XPShadowedObject ShadowedContainer
        {
            get
            {
                // Yields null when the container is not an XPShadowedObject.
                return Container as XPShadowedObject;
            }
        }
    }

}

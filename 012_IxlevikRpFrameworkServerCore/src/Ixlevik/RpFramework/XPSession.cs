/*
 * Server-side session object, created through the internal constructor with the user, name and
 * application it was opened with. It holds a key/value data store and a set of licensed feature
 * ids. Both tables are synchronized Hashtables, and SyncRoot returns the server's lock, so all
 * sessions and the server lock together.
 */
using System;
using System.Xml.Schema;
using System.Collections;
using Ixlevik.RpFramework.Server.Core;

namespace Ixlevik.RpFramework
{	
	/// <summary>
	/// Class XPSession
	/// 
	/// All Remote Protocol objects are XMLSerializable using overloaded 
	/// setXML/getXML methods
	/// </summary>
	public class XPSession : XPSessionSkeleton, ISingleton
	{		
        public readonly string User;
        public readonly string Name;
        public readonly string Application;

        private readonly Hashtable m_data = Hashtable.Synchronized(new Hashtable());

        private readonly Hashtable m_licensedPlugins = Hashtable.Synchronized(new Hashtable());

        /// <summary>
        /// This constructor always fails its assertion, so sessions can only come from the internal
        /// constructor.
        /// </summary>
        private XPSession()
        {
            Assert.Verify(false, "Client can not create XPSession directly.");
        }

        internal XPSession(string i_user, string i_name, string i_application)
        {        
            User = i_user;
            Name = i_name;
            Application = i_application;            
        }

        public override Lockable SyncRoot
        {
            get { return XPServerRemote.Server.SyncRoot; }
        }

        public override void SetData(string i_key, string i_data)
        {        
            // Casting to Object sends the call to the general overload below, so string and object
            // data share one table.
            SetData((Object)i_key, (Object)i_data);        
        }

        public override void GetData(string i_key, out string o_data)
        {
            o_data = GetData(i_key) as string;
            // A missing key and a non-string value both read back as an empty string, never as
            // null.
            if (o_data == null)
            {
                o_data = string.Empty;                
            }
        }

        public override void AddLicense(string i_featureId)
        {
            // The key and the value are both the feature id, so adding the same id twice leaves a
            // single entry.
            m_licensedPlugins[i_featureId] = i_featureId;
        }

        public bool IsLicensed(string i_featureId)
        {
            return m_licensedPlugins.Contains(i_featureId);
        }

        public void SetData(Object i_key, Object i_data)
        {
            m_data[i_key] = i_data;
        }

        public Object GetData(Object i_key)
        {
            return m_data[i_key];
        }

        public ArrayList GetData()
        {
            // Returns a new list of the DictionaryEntry pairs present at that moment; changes to
            // the list do not reach the session.
            return new ArrayList(m_data);
        }

        public override void Ping()
        {
         
        }

        public static void Heartbeat()
        {
            
        }
    }    
}

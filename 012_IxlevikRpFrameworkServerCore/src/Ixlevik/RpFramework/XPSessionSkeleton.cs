/*
 * Dispatch layer for XPSession's remote methods. The static constructor copies the base method
 * table and adds one XRemoteMethod per session call, keyed by a fingerprint string; fingerprint
 * lookup returns the handler, or null when the fingerprint is absent. Each handler reads its
 * arguments from the request, releases them, calls the abstract method and sends a response.
 * Instance handlers hold the object's SyncRoot lock for the whole call; the static Heartbeat
 * handler takes no lock.
 */
using System;
using System.Xml.Schema;
using System.Collections;
using System.Collections.ObjectModel;
using Ixlevik.RpFramework.Server.Core;
using Ixlevik.RpFramework.Metaschema;

namespace Ixlevik.RpFramework
{
	/// <summary>
	/// Contains the Skeleton Implementation of XPSession.
	/// 
	/// All abstract methods should be implemented in the XPSession Class
	/// to get a concrete implementation of XPSession.
	/// </summary>
	public abstract class XPSessionSkeleton : XProtocolObject
	{
		public XPSessionSkeleton()
		{
		}

		#region RemoteMethodsStuff
		public static readonly SchemaNode ms_metaSchema;
		
		public static readonly ReadOnlyDictionary<string, PropertyMetadata> ms_propertyMetadataMap;
    
        protected static readonly Hashtable ms_Methods;

		static XPSessionSkeleton()
		{
			XPSessionSkeleton.ms_Methods = null;
			// Cloning keeps every base method reachable, and additions here do not change the base
			// table.
			XPSessionSkeleton.ms_Methods = (Hashtable)XProtocolObjectSkeleton.ms_Methods.Clone();
			// A fingerprint is the method name followed by "direction_type" for each parameter,
			// separated by "/"; "GetData/in_string/out_string" means one input and one output
			// string. Hashtable.Add throws on a duplicate key, so a fingerprint already in the
			// base table would make type initialization fail.
			XPSessionSkeleton.ms_Methods.Add ( "SetData/in_string/in_string", new XRemoteMethod ( "SetData/in_string/in_string", XRemoteMethod.eMethodType.kDefault, new XRemoteMethod.XRemoteMethodHandler(XPSessionSkeleton.Xml_SetData_1)) );
			XPSessionSkeleton.ms_Methods.Add ( "GetData/in_string/out_string", new XRemoteMethod ( "GetData/in_string/out_string", XRemoteMethod.eMethodType.kDefault, new XRemoteMethod.XRemoteMethodHandler(XPSessionSkeleton.Xml_GetData_2)) );
			XPSessionSkeleton.ms_Methods.Add ( "AddLicense/in_string", new XRemoteMethod ( "AddLicense/in_string", XRemoteMethod.eMethodType.kDefault, new XRemoteMethod.XRemoteMethodHandler(XPSessionSkeleton.Xml_AddLicense_3)) );
			XPSessionSkeleton.ms_Methods.Add ( "Ping", new XRemoteMethod ( "Ping", XRemoteMethod.eMethodType.kDefault, new XRemoteMethod.XRemoteMethodHandler(XPSessionSkeleton.Xml_Ping_4)) );
			// Registered as kStatic; its handler never uses the object argument.
			XPSessionSkeleton.ms_Methods.Add ( "Heartbeat", new XRemoteMethod ( "Heartbeat", XRemoteMethod.eMethodType.kStatic, new XRemoteMethod.XRemoteMethodHandler(XPSessionSkeleton.Xml_Heartbeat_5)) );
			// The metadata is read from XPSessionSkeleton, but the schema node is built for the
			// XPSession type.
			XPSessionSkeleton.ms_propertyMetadataMap = PropertyMetadata.GetPropertiesMetadata(typeof(XPSessionSkeleton));
			XPSessionSkeleton.ms_metaSchema = new SchemaNode(typeof(XPSession), XPSessionSkeleton.ms_propertyMetadataMap);
        }

        public override SchemaNode schema
        {
            get { return XPSessionSkeleton.ms_metaSchema; }
        }
        
        public override ReadOnlyDictionary<string, PropertyMetadata> _MetadataMap
        {
            get { return XPSessionSkeleton.ms_propertyMetadataMap; }
        }

        /// <summary>
        /// The static and instance lookups read the same table.
        /// </summary>
        public static XRemoteMethod GetRemoteMethodStatic ( string i_fingerprint )
        {
			return ( XRemoteMethod ) XPSessionSkeleton.ms_Methods[ i_fingerprint ];
        }

        public override XRemoteMethod GetRemoteMethod ( string i_fingerprint )
        {
			return ( XRemoteMethod ) XPSessionSkeleton.ms_Methods[ i_fingerprint ];
        }

		private static void Xml_SetData_1 ( ServerObjectBase i_object, IRequest i_context ) 
		{ 
			// The using block releases the lock after the response is sent, or when an exception
			// leaves the block.
			using ( Lock objectLock = new Lock ( i_object.SyncRoot ) )
			{ 
				// Arguments are read by expected type and zero-based position, in the order of the
				// method's parameters.
				string key = (string) i_context.GetArg ( typeof(string), 0 );
				string data = (string) i_context.GetArg ( typeof(string), 1 );

				// Every argument must be read before this call; the implementation runs only after
				// the arguments are released.
				i_context.ReleaseArgs ( );

				 ( ( XPSessionSkeleton ) i_object ).SetData ( key, data );

				i_context.BeginResponse ( );
				i_context.EndAndSendResponse();
			} 
		}

		private static void Xml_GetData_2 ( ServerObjectBase i_object, IRequest i_context ) 
		{ 
			using ( Lock objectLock = new Lock ( i_object.SyncRoot ) )
			{ 
				string key = (string) i_context.GetArg ( typeof(string), 0 );

				i_context.ReleaseArgs ( );

				string data;
				 ( ( XPSessionSkeleton ) i_object ).GetData ( key, out data );

				i_context.BeginResponse ( );
				// The out parameter is returned to the client as the response's return value.
				i_context.AddRetval ( data, typeof(string));
				i_context.EndAndSendResponse();
			} 
		}

		private static void Xml_AddLicense_3 ( ServerObjectBase i_object, IRequest i_context ) 
		{ 
			using ( Lock objectLock = new Lock ( i_object.SyncRoot ) )
			{ 
				string featureId = (string) i_context.GetArg ( typeof(string), 0 );

				i_context.ReleaseArgs ( );

				 ( ( XPSessionSkeleton ) i_object ).AddLicense ( featureId );

				i_context.BeginResponse ( );
				i_context.EndAndSendResponse();
			} 
		}

		private static void Xml_Ping_4 ( ServerObjectBase i_object, IRequest i_context ) 
		{ 
			using ( Lock objectLock = new Lock ( i_object.SyncRoot ) )
			{ 
				i_context.ReleaseArgs ( );

				 ( ( XPSessionSkeleton ) i_object ).Ping ( );

				i_context.BeginResponse ( );
				i_context.EndAndSendResponse();
			} 
		}

		private static void Xml_Heartbeat_5 ( ServerObjectBase i_object, IRequest i_context ) 
		{ 

				// No lock is taken because the call is static and touches no object state.
				i_context.ReleaseArgs ( );

				XPSession.Heartbeat ( );

				i_context.BeginResponse ( );
				i_context.EndAndSendResponse();

		}

		#endregion RemoteMethodsStuff

        #region AbstractMethods

        public abstract void SetData ( string i_key, string i_data );

        public abstract void GetData ( string i_key, out string o_data );

        public abstract void AddLicense ( string i_featureId );

        public abstract void Ping ( );

#endregion AbstractMethods

        #region EventMatchers
        
        public override Boolean EventMatcher ( IRequest i_context ) 
        { 
            // Sessions add no filtering of their own; matching is left to the base class.
            return base.EventMatcher ( i_context );
        }        
        #endregion EventMatchers

		public static PackageManager.ClassInfo _classInfo 
        { 
            get 
            { 
                // The list stays empty because this class declares no events.
                ArrayList events = new ArrayList ( );
                
                // A new ClassInfo is built on every read and chained to the base class's info.
                return new PackageManager.ClassInfo ( XProtocolObjectSkeleton._classInfo, typeof(XPSession), 1, false, events, "" );
            } 
        }
    }
}

/*
 * Declares a proxy type that adds no client methods of its own, only a schema built once from its
 * own type and two creation helpers that obtain instances from a transaction context. The static
 * constructor builds the property metadata map first, then the schema node from that map, and the
 * overridden accessors hand those same two static objects back for each instance. Callers create
 * instances through the context, because the constructor is protected.
 */
using Ixlevik.RpFramework.Metaschema;
using Ixlevik.RpFramework.Client;
using Ixlevik.RpFramework.Client.Marshaller;
using System;
using System.Collections.ObjectModel;
namespace Ixlevik.RpFramework.stubs
{
    /// <summary>
    /// Base class to all classes with shadowed properties. Implements shadowing for property values.
    /// </summary>
    [HelpAttribute(@"Base class to all classes with shadowed properties. Implements shadowing for property values.")]
    public class XPShadowedObject 
        : XProtocolObject
    {
        #region Schema

        // construct the schema data
        public static readonly SchemaNode ms_metaSchema;
        public static readonly ReadOnlyDictionary<string, PropertyMetadata> ms_propertyMetadataMap;

        protected static bool ms_serverInstantiate = false;
        protected static int ms_serverClassVersion = 1;

        static XPShadowedObject()
        {
            // Order matters here: the schema node is built from this map, so the map must exist
            // first.
            ms_propertyMetadataMap = PropertyMetadata.GetPropertiesMetadata(typeof(XPShadowedObject));
            ms_metaSchema = new SchemaNode(typeof(XPShadowedObject), ms_propertyMetadataMap);
        }

        #endregion Schema

        #region Constructors

        /// <summary>
        /// The cast assumes the context returns an XPShadowedObject when asked for this type.
        /// </summary>
        public static XPShadowedObject _Create(ITransactionContext i_context)
        {
            return (XPShadowedObject)i_context.CreateNewObject(typeof(XPShadowedObject));
        }

        /// <summary>
        /// Unlike the overload above, this passes a caller-chosen object id to the context.
        /// </summary>
        public static XPShadowedObject _Create(ITransactionContext i_context, Guid i_objectId)
        {
            return (XPShadowedObject)i_context.CreateOrGetObject(typeof(XPShadowedObject), i_objectId);
        }

        protected XPShadowedObject(ITransactionContext i_context, Guid i_objectId)
            : base(i_context, i_objectId)
        {
            init();
        }

        private void init()
        {
            // if you need to do custom initialization, write logic here.
        }

        // end constructors

        #endregion Constructors

        #region Metaschema Interface
        /// <summary>
        /// Gets schema for this object.
        /// </summary>
        public override SchemaNode _Schema
        {
            get
            {
                // Returns the static schema, so all instances of this exact type report one shared
                // node.
                return XPShadowedObject.ms_metaSchema;
            }
        }

        /// <summary>
        /// Gets metadata map for this object.
        /// </summary>
        public override ReadOnlyDictionary<string, PropertyMetadata> _MetadataMap
        {
            get
            {
                return XPShadowedObject.ms_propertyMetadataMap;
            }
        }

        #endregion Metaschema Interface
    }
}

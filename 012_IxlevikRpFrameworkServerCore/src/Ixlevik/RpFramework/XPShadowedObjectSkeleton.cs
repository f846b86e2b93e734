namespace Ixlevik.RpFramework
{
    #region using ...

    using System;
    using System.Collections;
    using System.Collections.ObjectModel;
    using Ixlevik.RpFramework.Server.Core;
    using Ixlevik.RpFramework.Server.Marshaller.Binary;
    using Ixlevik.RpFramework.Server.Marshaller.Binary.BinarySchema;   //sg!usings
    using Ixlevik.RpFramework.Metaschema;

    #endregion

    #region ...[ XPShadowedObject ]---------------------------------------------------
    /// <summary>
    /// This abstract class provides the basic XProtocol object functionality.
    /// </summary>
    //X[(auto_gen_attribs_start)]XX(2011-03-17 06:25:08Z)
    /*
     * For internal use only! CNL: 73573.
     * This attribute was automatically generated. Do not change the values.
     * 73c2a7f4-3db4-9713-b17e-7e3653229d4d.
     */
    [XInfo(XmiId = "73c2a7f4-3db4-9713-b17e-7e3653229d4d", Owner = "")]
    //X[(auto_gen_attribs_end)]XX
    [XMetaclass(ms_name = "XPShadowedObject", ms_schemaKind = XProtocolSchemaKind.SkeletonKind)]
    [CLSCompliant(false)]
    //S[(ClassOrStructure)]
    abstract public class XPShadowedObjectSkeleton : XProtocolObject
    //S[&ClassOrStructure]
    //E[(ClassOrStructure)]
    //S[(Union)]
    //S[&Union]
    //E[(Union)]
    //S[(Attribute)]
    //S[&Attribute]
    //E[(Attribute)]
    //S[(Operation)] 
    //S[&Operation]
    //E[(Operation)]
    //S[(Constructor)]
    //S[&Constructor]
    //E[(Constructor)] 
    {

        #region ...[ Public Members ]-----------------------------------

        #region ...[ Public Properties ]--------------------------------

        #region ...[ Schema ]--------------------------------

        /// <summary>
        /// Shared by every instance; the schema getter returns this same node rather than building
        /// one per object.
        /// </summary>
        public static readonly SchemaNode ms_metaSchema;

        /// <summary>
        /// Static schema annotation
        /// </summary>
        public static readonly ReadOnlyDictionary<string, PropertyMetadata> ms_propertyMetadataMap;

        /// <summary>
        /// The remote methods of this class, keyed by fingerprint
        /// </summary>
        protected static new readonly Hashtable ms_Methods;

        static XPShadowedObjectSkeleton()
        {
            // The derived table starts as a copy of the base class table, so entries added here
            // never leak into XProtocolObjectSkeleton's methods; the null assignment is
            // overwritten on the next line.
            ms_Methods = null;
            ms_Methods = (Hashtable)XProtocolObjectSkeleton.ms_Methods.Clone();
			
            // Metadata must be built before the schema node, which is constructed from this map.
            ms_propertyMetadataMap = PropertyMetadata.GetPropertiesMetadata(typeof(XPShadowedObjectSkeleton));
            ms_metaSchema = new SchemaNode(typeof(XPShadowedObject), ms_propertyMetadataMap);

        }


        /// <summary>
        /// Default constructor
        /// </summary>
        //X[(auto_gen_attribs_start)]XX(2011-03-17 06:25:08Z)
        /*
         * For internal use only! CNL: 73573.
         * This attribute was automatically generated. Do not change the values.
         * 8d93a49a-82cb-cdf9-b17e-7e3653229d4d.
         */
        [XInfo(XmiId = "8d93a49a-82cb-cdf9-b17e-7e3653229d4d", Owner = "")]
        //X[(auto_gen_attribs_end)]XX
        public XPShadowedObjectSkeleton()
            : base()
        {
        }
        
        //S[(PropOverride)]

        /// <summary>
        /// Property Skeleton 
        /// </summary>
        //X[(auto_gen_attribs_start)]XX(2011-03-17 06:25:08Z)
        /*
         * For internal use only! CNL: 73573.
         * This attribute was automatically generated. Do not change the values.
         * 8d93a49a-82cb-cdf9-b17e-7e3653229d4e.
         */
        [XInfo(XmiId = "8d93a49a-82cb-cdf9-b17e-7e3653229d4e", Owner = "87a4a29f-b246-47bf-b17c-7e3653229d4d")]
        [XProperty(SchemaKind.AttributeKind, "", true, false), XUpdate(XUpdateMode.Once), XAccess(XAccessMode.Read)]
        //X[(auto_gen_attribs_end)]XX
        public override SchemaNode schema
        //S[&PropOverride]
        //E[(package)] 
        {
            get
            {
                // Same static node for all instances, matching the XUpdate Once attribute on this
                // property.
                return ms_metaSchema;
            }
        }

        /// <summary>
        /// The map of the schema properties.
        /// </summary>
        //S[(PropOverride)]
        //S[&PropOverride]
        public override ReadOnlyDictionary<string, PropertyMetadata> _MetadataMap
        {
            get
            {
                // Static, read-only map shared by every instance of this class.
                return ms_propertyMetadataMap;
            }
        }
        #endregion (Schema)

        #endregion (Public Properties)

        #region ...[ Public Operations ]--------------------------------



        /// <summary>
        /// Get the access method for remote method invocations.
        /// Called by the server while processing a remote query for my accessors
        /// </summary>
        /// <param name="i_fingerprint">fingerprint of the message being processed</param>
        /// <returns>the accessor for the method</returns> 
        //S[(public)] 
        //X(OP)
        public static XRemoteMethod GetRemoteMethodStatic(string i_fingerprint)
        {
            // Hashtable indexing yields null for an unknown fingerprint, so callers get null
            // instead of an exception when no method matches.
            return (XRemoteMethod)ms_Methods[i_fingerprint];
        }
        /// <summary>
        /// Get the access method for remote method invocations.
        /// Called by the server while processing a remote query for my accessors
        /// </summary>
        /// <param name="i_fingerprint">fingerprint of the message being processed</param>
        /// <returns>the accessor for the method</returns> 
        //S[(public)(OP)(mod)(impl_redefine)] 
        public override XRemoteMethod GetRemoteMethod(string i_fingerprint)
        //S[&/OP/]
        //E[/OP/] 
        {
            //X: Expected to be over-written by the classes that derive from this without calling the base method at all.
            return (XRemoteMethod)ms_Methods[i_fingerprint];
        }

        /// <summary>
        /// EventMatcher checks that the given request is an event registration message,
        /// matches it to earlier received registration messages and calls the relevant eventhandler.
        /// The method returns a boolean value true if event request is matched.
        /// </summary>
        /// <param name="i_context">An IRequest context object</param>
        /// <returns>a boolean value true if event request is applicable for self</returns>
        //S[(inheritedDoc)] 
        //X(OP)
        //S[(Inherited)]
        public override Boolean EventMatcher(IRequest i_context)
        //S[&Inherited]
        //E[/OP/] 
        {
            // Adds no matching of its own; event registrations are resolved entirely by the base
            // class.
            return base.EventMatcher(i_context);
        }

        #endregion (Public Operations)

        #endregion (Public Members)

        #region ...[ Class Info ]-------------------------------

        /// <summary>
        /// Get the class info for the current object.
        /// </summary>
        //S[(public)(static)(Attribute)]
        public static PackageManager.ClassInfo _classInfo
        //S[(ReturnInner)]
        {
            get
            {
                // A new empty interface list and a new ClassInfo are created on every read, so
                // callers never share or mutate a cached instance.
                ArrayList /*<PackageManager.ClassInfo.Interface>*/ interfaces = new ArrayList();
                // The base class info is passed as parent so the package manager sees this class
                // as derived from XProtocolObjectSkeleton.
                return new PackageManager.ClassInfo(XProtocolObjectSkeleton._classInfo,
                                                    typeof(XPShadowedObject), 1, false, interfaces, "");
            }
        }
        //S[&ReturnInner]
        #endregion

    }
    //S[&ClassOrStructure]
    #endregion ...................................[ XPShadowedObject ]------------

}

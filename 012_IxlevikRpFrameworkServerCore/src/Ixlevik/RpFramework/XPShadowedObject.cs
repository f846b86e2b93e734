namespace Ixlevik.RpFramework
{
    #region using ...

    using System;
    using System.Threading;
    using System.Reflection;
    using System.ComponentModel;
    using Ixlevik.RpFramework.Server.Core;
    using Ixlevik.RpFramework.Server.Marshaller.Binary;
    using Ixlevik.RpFramework.Server.Marshaller.Binary.BinarySchema;   //sg!usings
    using Ixlevik.RpFramework.Metaschema;

    #endregion

    #region ...[ XPShadowedObject ]---------------------------------------------------
    /// <summary>
    /// This abstract class provides the basic XProtocol object functionality.
    /// </summary>
    //X[(auto_gen_attribs_start)]XX(2011-03-17 06:25:09Z)
    /*
     * For internal use only! CNL: 117708.
     * This attribute was automatically generated. Do not change the values.
     * 73c2a7f4-3db4-9713-b17e-7e3653229d4d.
     */
    [XInfo(XmiId = "73c2a7f4-3db4-9713-b17e-7e3653229d4d", Owner = "")]
    //X[(auto_gen_attribs_end)]XX
    [XMetaclass(ms_name = "XPShadowedObject", ms_schemaKind = XProtocolSchemaKind.Concrete | XProtocolSchemaKind.Mixin | XProtocolSchemaKind.Mapper)]
    [CLSCompliant(false)]
    //S[(ClassOrStructure)]
    abstract public class XPShadowedObject : XPShadowedObjectSkeleton
    //S[+ClassHead]
    //S[(Mixin)]

    //S[&ClassOrStructure]
    //E[(Mixin)]
    //S[(ConstructorImpl)]
    //x: Constructors that launch internal representations of server objects
	//x: are only called be the server method execution context
	//x: therefore they are local (although remotable) and 
	//x: public They must call their base object constructor.

    //S[&ConstructorImpl]
    //E[(ConstructorImpl)]
    //E[(Constructor)]  // transformed from service
    //S[(ClassOrStructure)] // transformed from package

    //S[&ClassOrStructure]
    //E[(Union)]
    //S[(Attribute)]
    //S[&Attribute]
    //E[(Attribute)]
    //S[(Operation)] 

    //S[&Operation]
    //E[(Operation)]
    {

        //S[(Attribute)]
		private Boolean m_shadowed;
        //S[&Attribute]
        //E[(Attribute)]
        #region ...[ Public Members ]-----------------------------------

        /// <summary>
        /// At instance construction initialize all members after XProtocolObjectSkeleton constructor has been called.
        /// </summary>
        //X[(auto_gen_attribs_start)]XX(2011-03-17 06:25:09Z)
        /*
         * For internal use only! CNL: 117708.
         * This attribute was automatically generated. Do not change the values.
         * afa6c076-e2c9-cd20-b180-70a5a5db0fc2.
         */
        [XInfo(XmiId = "afa6c076-e2c9-cd20-b180-70a5a5db0fc2", Owner = "")]
        //X[(auto_gen_attribs_end)]XX
        protected XPShadowedObject()
            : base()
        {
        }

        #region ...[ Public Properties ]--------------------------------

        #region ...[ Accessors and Mutators ]--------------------------------

        /// <summary>
        /// True if and only if the current execution context belongs to a client channel.
        /// </summary>
        //X[(auto_gen_attribs_start)]XX(2011-03-17 06:25:09Z)
        /*
         * For internal use only! CNL: 117708.
         * This attribute was automatically generated. Do not change the values.
         * 109e3a59-f308-db13-b17e-7e3653229d4d.
         */
        [XInfo(XmiId = "109e3a59-f308-db13-b17e-7e3653229d4d", Owner = "efccf4ab-9a40-49a3-18e4-2a4c00f5b5ef")]
        [XProperty(SchemaKind.AttributeKind, "", false, false), XUpdate(XUpdateMode.Unrestricted), XAccess(XAccessMode.Read)]
        //X[(auto_gen_attribs_end)]XX
        public Boolean IsClientCall
        //S[(Attribute)]
        {
            //S[+Attribute]
            get
            {
                // Any non-null channel on the current execution context counts as a client call;
                // server-internal execution has no channel.
                return ExecContext.CurrentContext.Channel != null;
            }
        }
        //S[&Attribute]
        //S[&Attribute]
        //E[(Attribute)]

        /// <summary>
        /// True iff shadowing is needed because of client method execution
        /// </summary>
        //X[(auto_gen_attribs_start)]XX(2011-03-17 06:25:09Z)
        /*
         * For internal use only! CNL: 117708.
         * This attribute was automatically generated. Do not change the values.
         * f48eca4e-4c03-1fe6-b18b-70a5a5db0fc2.
         */
        [XInfo(XmiId = "f48eca4e-4c03-1fe6-b18b-70a5a5db0fc2", Owner = "efccf4ab-9a40-49a3-18e4-2a4c00f5b5ef")]
        [XProperty(SchemaKind.AttributeKind, "", false, false), XUpdate(XUpdateMode.Unrestricted), XAccess(XAccessMode.Read)]
        //X[(auto_gen_attribs_end)]XX
        public Boolean NeedToShadow
        //S[(Attribute)]
        {
            get
            {
                // Both conditions are needed: shadowing must be switched on and the call must come
                // from a client channel.
                return IsClientCall && Shadowed;
            }
        }
        //E[(Attribute)]

        /// <summary>
        /// Should we have a shadow copy?
        /// </summary>
        //X[(auto_gen_attribs_start)]XX(2011-03-17 06:25:09Z)
        /*
         * For internal use only! CNL: 117708.
         * This attribute was automatically generated. Do not change the values.
         * 9ec57fa1-5fad-278e-b17c-7e3653229d4d.
         */
        [XInfo(XmiId = "9ec57fa1-5fad-278e-b17c-7e3653229d4d", Owner = "41861588-fab3-413e-13a8-dc132b4cd652")]
        [XProperty(SchemaKind.AttributeKind, "", true, false), XUpdate(XUpdateMode.Once), XAccess(XAccessMode.None)]
        [PropertyMetadata(@"" +
            @"<Text>" +
          @"</Text>" +
          @"<Summary>" +
          @"</Summary>")
        ]
        //X[(auto_gen_attribs_end)]XX
        [System.ComponentModel.DefaultValue(false)]
        [Description(@"" +
@"")]

		[XPath(ms_xpath = "Shadowed")]
        public Boolean Shadowed
        //S[(Attribute)]
        {
            get
            {
                return m_shadowed;
            }
			set
			{
				// The flag and the start or stop of all shadowed properties change under the
				// object's lock, so no property is read or written half-way through a switch.
				using (new Lock(SyncRoot))
				{
				// Setting the same value again is a no-op, so StartShadowing or StopShadowing
				// never runs twice in a row.
				if (m_shadowed != value)
				{
					m_shadowed = value;
					// The field is assigned before the properties are switched, so code inside
					// StartShadowing or StopShadowing already sees the new state.
					if (m_shadowed)
					{
						StartShadowing();
					}
					else
					{
						StopShadowing();
					}
				}
				}
			}
        }
        //E[(Attribute)]

        /// <summary>
        /// Start shadowing the open properties
        /// </summary>
        //X[(auto_gen_attribs_start)]XX(2011-03-17 06:25:09Z)
        /*
         * For internal use only! CNL: 117708.
         * This attribute was automatically generated. Do not change the values.
         * 80422332-93b8-dbbd-b17c-7e3653229d4d.
         */
        [XInfo(XmiId = "80422332-93b8-dbbd-b17c-7e3653229d4d", Owner = "27a6b0b3-167b-4052-3b2b-de207463b3bc")]
        [XProperty(SchemaKind.OperationKind, "", true, false)]
        [PropertyMetadata(@"" +
            @"<Text>" +
          @"</Text>" +
          @"<Summary>" +
          @"</Summary>")
        ]
        //X[(auto_gen_attribs_end)]XX
        [Description(@"" +
@"")]
		private void StartShadowing()
        //S[(Operation)]
        //S[(bodyAdded)]
        {
            //S[+bodyAdded]
            FieldInfo[] fields = GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance);
            // Only non-public instance fields declared on the runtime type are scanned; public
            // fields and private fields declared in base classes are not returned by this lookup.
            IShadowedProperty sp;
            foreach (FieldInfo field in fields)
            {
                // Fields that are null or not IShadowedProperty give null here and are skipped.
                sp = field.GetValue(this) as IShadowedProperty;
                if (sp != null)
                {
                    // Runs while the Shadowed setter holds the object's lock.
                    sp.StartShadowing();
                }
            }
            //S[&bodyAdded]
            //S[&Operation]
        }
        //E[(Operation)]

        /// <summary>
        /// Stop shadowing the open properties
        /// </summary>
        //X[(auto_gen_attribs_start)]XX(2011-03-17 06:25:09Z)
        /*
         * For internal use only! CNL: 117708.
         * This attribute was automatically generated. Do not change the values.
         * b2dd92ab-16ca-eab3-b17d-7e3653229d4d.
         */
        [XInfo(XmiId = "b2dd92ab-16ca-eab3-b17d-7e3653229d4d", Owner = "27a6b0b3-167b-4052-3b2b-de207463b3bc")]
        [XProperty(SchemaKind.OperationKind, "", true, false)]
        [PropertyMetadata(@"" +
            @"<Text>" +
          @"</Text>" +
          @"<Summary>" +
          @"</Summary>")
        ]
        //X[(auto_gen_attribs_end)]XX
        [Description(@"" +
@"")]
		private void StopShadowing()
        //S[(Operation)]
        //S[(bodyAdded)]
        {
            //S[+bodyAdded]
            FieldInfo[] fields = GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance);
            // Same field scan as StartShadowing, so exactly the same properties are switched back.
            IShadowedProperty sp;
            foreach (FieldInfo field in fields)
            {
                sp = field.GetValue(this) as IShadowedProperty;
                if (sp != null)
                {
                    // Runs while the Shadowed setter holds the object's lock.
                    sp.StopShadowing();
                }
            }
            //S[&bodyAdded]
            //S[&Operation]
        }
        //E[(Operation)] 
		#endregion
		
		#endregion (Public Properties)
        
        //S[&Constructor]
        //E[(Constructor)] 
        #endregion (Public Members)
    }
    //S[&ClassOrStructure]
    #endregion ...................................[ XPShadowedObject ]------------

}

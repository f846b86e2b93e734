using System;
using Ixlevik.RpFramework.Server.Core;

namespace Ixlevik.RpFramework.Server.Core
{
    /// <summary>
    /// Contains all of the information necessary to
    /// execute a remote/local method
    /// </summary>
    /// <remarks>
	/// <para> The method is returned by the object via
	/// GetRemoteMethod()
	/// </para>
	/// </remarks>
    public class XRemoteMethod
    {
        /// <summary>
        /// A delegate type that maps all the remote callable methods of an object
        /// </summary>
        /// <param name="i_object">the object instance that is subject of the method</param>
        /// <param name="i_context">the method execution context</param>
        public delegate void XRemoteMethodHandler(ServerObjectBase i_object, IRequest i_context);

        /// <summary>
        /// An enum indicating the type of the method call:
        /// regular, constant, static, sync
        /// </summary>
        public enum eMethodType
        {
            /// <summary>
            /// kDefault is the first member and so the value 0, which an uninitialized eMethodType
            /// also takes.
            /// </summary>
            kDefault, 			// Regular method call.
            kConst,				// Method used for execution in const mode
            kStatic,		    // Const XProtocolObject method and no object context
            kSync               // Special XProtocol method for synchronization
        }

        /// <summary>
        /// Fields are readonly and only set in the constructor, so a descriptor never changes once
        /// it is stored in a method table.
        /// </summary>
        public readonly String Fingerprint;
        public readonly eMethodType Type;
        public readonly XRemoteMethodHandler Method;

        /// <summary>
        /// Constructor. Provides all the needed information when creating this object
        /// </summary>
        /// <param name="i_fingerprint">the request fingerprint for this method</param>
        /// <param name="i_type">the method type (regular/static/const)</param>
        /// <param name="i_method">the actual method invocation delegate</param>
        public XRemoteMethod(String i_fingerprint, eMethodType i_type, XRemoteMethodHandler i_method)
        {
            // No argument is checked; a null fingerprint or delegate is stored as given.
            Fingerprint = i_fingerprint;
            Type = i_type;
            Method = i_method;
        }
    }
}

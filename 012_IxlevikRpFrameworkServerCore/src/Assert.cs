using System;
using System.Diagnostics;

namespace Ixlevik.RpFramework.Server.Core
{
	/// <summary>
	/// Raises AssertException carrying the caller's stack and the Valdelin.VerificationError message
	/// id.
	/// </summary>
	public class Assert
	{
		/// <summary>
		/// Defines an assert exception.. Will get thrown as a result of calling some Assert functions.
		/// </summary>
		[DebuggerNonUserCode]
		public class AssertException : ServerException 
		{
			/// <summary>
			/// Constructor for the Assert Exception.
			/// </summary>
            /// <param name="i_id">message resource id.</param>
			internal AssertException(StackTrace i_trace, string i_id, params object[] i_args)
                :	base(i_trace, i_id, i_args)
			{
			}
		}
	
		/// <summary>
		/// Private constructor, class is utility.
		/// </summary>
		private Assert(){}

		/// <summary>
		/// Verifies that an assertion given is true.
		/// If not, will throw an exception.
		/// </summary>
		/// <param name="i_assertion">The assertion to be verified.</param>
		public static void Verify(bool i_assertion)
		{
			// An empty format with no args formats to an empty string, so the failure carries no
			// extra text.
			Verify(i_assertion, "");
		}

		/// <summary>
		/// Verifies that an assertion given is true.
		/// If not, will throw an exception with additional information given.
		/// </summary>
        /// <param name="i_assertion">The assertion to be verified.</param>
        /// <param name="i_fmt">Format string for Aditional failure information.</param>
        /// <param name="args">Arguments for formatting.</param>
		public static void Verify(bool i_assertion, string i_fmt, params object[] args)
		{
			if (!i_assertion) 
			{
				// The format is applied only on failure, so passing assertions pay nothing for
				// formatting.
				Verify(i_assertion, string.Format(i_fmt, args));
			}
		}

		/// <summary>
		/// Verifies that an assertion given is true.
		/// If not, will throw an exception with additional information given.
		/// </summary>
		/// <param name="i_assertion">The assertion to be verified.</param>
		/// <param name="i_additionalText">Additional failure information.</param>
		public static void Verify(bool i_assertion, string i_additionalText)
		{
			if (!i_assertion) 
			{
                // Skipping one frame makes the trace start at the caller of Verify, not at Verify
                // itself.
                throw new AssertException(new StackTrace(1, true), 
                    "Valdelin.VerificationError", i_additionalText);
			}
		}
	}
}

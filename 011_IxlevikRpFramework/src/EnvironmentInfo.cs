using System;

namespace Ixlevik.RpFramework
{
	/// <summary>
	/// Facts about the process that size the framework's resources.
	/// </summary>
	public static class EnvironmentInfo
	{
		/// <summary>
		/// Scales the thread pool limits (AdaptiveThreadPool): a 64-bit process has the address
		/// space for twice the threads (and stacks) of a 32-bit one.
		/// </summary>
		public static int ThreadMultiplier
		{
			get { return Environment.Is64BitProcess ? 2 : 1; }
		}
	}
}

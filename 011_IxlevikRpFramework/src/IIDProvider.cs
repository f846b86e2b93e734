using System;

namespace Ixlevik.RpFramework
{
	/// <summary>
	/// IIDProvider interface defines a unique ID for an object.
	/// </summary>
	public interface IIDProvider
	{
		/// <summary>
		/// ObjectId
		/// </summary>
		Guid _ObjectId { get; }
	}
}

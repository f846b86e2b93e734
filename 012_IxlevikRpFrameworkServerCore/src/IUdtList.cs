/*
 * A cloneable non-generic list that also reports its element type.
 */
using System;
using System.Collections;

namespace Ixlevik.RpFramework.Server.Core {

	public interface IUdtList : IList, ICloneable {
		Type ElementType { get; }
	}

}

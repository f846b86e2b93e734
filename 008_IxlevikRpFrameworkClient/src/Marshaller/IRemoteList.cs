/*
 * A cloneable, non-generic list that reports its element type.
 */
using System;
using System.Collections;

namespace Ixlevik.RpFramework.Client.Marshaller
{
  public interface IRemoteList : IList, ICloneable
  {
    Type ElementType { get; }
  }
}

/*
 * An immutable record of one property change: the property name, its type and its new value.
 */
using System;

namespace Ixlevik.RpFramework.Client.Marshaller
{
  public class RemoteObjectChange {
    public RemoteObjectChange(string  i_propName, Type      i_type, object    i_value)
    {
      PropertyName = i_propName;
      Type = i_type;
      Value = i_value;
    }

    public readonly string   PropertyName;
    public readonly object   Value;
    public readonly Type     Type;

  }
}

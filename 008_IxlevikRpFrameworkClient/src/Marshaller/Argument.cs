using System;

namespace Ixlevik.RpFramework.Client.Marshaller
{
  /// <summary>
  /// An argument to a remote call.
  /// </summary>
  public class Argument {

    /// <summary>
    /// The value of the property.
    /// </summary>
    public readonly Object Value;

    /// <summary>
    /// The type of the argument.
    /// </summary>
    public readonly Type Type;

    /// <summary>
    /// The direction of the call.
    /// </summary>
    public readonly eArgumentDirection Direction;

    /// <summary>
    /// Initalizes a new instance of the <see cref="Argument"/> class.
    /// </summary>
    public Argument (object i_value, Type i_type, eArgumentDirection i_direction) {
      // Value may be null, for example for a kOut argument before the call completes.
      Value     = i_value;
      Type      = i_type;
      Direction = i_direction;
    }
  }
}

/*
 * Pairs one remote object with the array of property changes meant for it. Both fields are set
 * once in the constructor.
 */
namespace Ixlevik.RpFramework.Client.Marshaller
{
  public class RemoteObjectChangeSet {
    public RemoteObjectChangeSet (IRemoteObject              i_object, RemoteObjectChange[] i_changes)
    {
      RemoteObject = i_object;
      Changes = i_changes;
    }

    public readonly IRemoteObject   RemoteObject;
    public readonly RemoteObjectChange[]   Changes;
  }
}

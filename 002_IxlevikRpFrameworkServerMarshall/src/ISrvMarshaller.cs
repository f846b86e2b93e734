/*
 * Holds the data shapes and the contract for a server-side marshaller. Open takes the
 * ResponseCallback that receives ISrvResponse values, Process accepts ISrvRequest values, and
 * ApplyChanges takes a change set that groups per-property values under one remote object.
 */
using System;

namespace Ixlevik.RpFramework.Server.Marshaller
{
    public class SrvArgument
    {
        public readonly object Value;
        public readonly string Type;
        public readonly string Direction;

        /// <summary>
        /// Type and Direction are stored exactly as given, and nothing checks them against Value.
        /// </summary>
        public SrvArgument(object i_value, string i_type, string i_direction)
        {
            Value = i_value;
            Type = i_type;
            Direction = i_direction;
        }
    }

    public class ServerObjectChange
    {
        public readonly string PropertyName;
        public readonly object Value;
        public readonly string Type;

        public ServerObjectChange(string i_propName, string i_type, object i_value)
        {
            PropertyName = i_propName;
            Type = i_type;
            Value = i_value;
        }
    }

    public class ServerObjectChangeSet
    {
        public readonly ISrvRemoteObject Object;
        /// <summary>
        /// The caller's array reference is kept rather than copied, so later edits to that array
        /// show through here.
        /// </summary>
        public readonly ServerObjectChange[] Changes;

        public ServerObjectChangeSet(ISrvRemoteObject i_object, ServerObjectChange[] i_changes)
        {
            Object = i_object;
            Changes = i_changes;
        }
    }

    public interface ISrvMarshaller 
    {
        void Open(int i_port, ResponseCallback i_callback);

        void Close();

        void Process(ISrvRequest i_request);

        void ApplyChanges(ServerObjectChangeSet i_changes);

        ISrvRemoteObject GetObject(Guid i_objectId, string i_type);

        IDisposable CreateExecContext();

        void Prefetch(ISrvRemoteObject obj);
    }
}

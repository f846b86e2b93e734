/*
 * One incoming request: flags for event registration, event cancellation or a method call, plus
 * the request id, target object, version, member name and arguments.
 */
using System;

namespace Ixlevik.RpFramework.Server.Marshaller
{

    public interface ISrvRequest
    {
        bool IsEventRegistration { get; }
        bool IsEventCancellation { get; }
        bool IsMethod { get; }

        long RequestId { get; }
        Guid ObjectId { get; }
        string ObjectType { get; }
        string Version { get; }
        string Name { get; }

        SrvArgument[] Arguments { get; }
    }
}

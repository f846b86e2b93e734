/*
 * Remote object identity, made of a type name and a Guid, with Lock and Unlock.
 */
using System;

namespace Ixlevik.RpFramework.Server.Marshaller
{
    public interface ISrvRemoteObject
    {
        string typeName { get; }
        Guid objectId { get; }

        void Lock();
        void Unlock();
    }
}

/*
 * Reply shape for a request, keyed by RequestId and carrying arguments or error details, plus the
 * callback type that delivers it.
 */
namespace Ixlevik.RpFramework.Server.Marshaller
{
    public interface ISrvResponse
    {
        long RequestId { get; }
        SrvArgument[] Arguments { get; }
        bool IsError { get; }
        bool IsMethod { get; }

        string ErrorId { get; }
        string ErrorMessage { get; }
        string ErrorStack { get; }
    }

    public delegate void ResponseCallback(ISrvResponse i_response);
}

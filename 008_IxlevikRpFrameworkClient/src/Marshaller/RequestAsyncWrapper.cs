using System.Threading.Tasks;

namespace Ixlevik.RpFramework.Client.Marshaller
{
  /// <summary>
  /// This adapter is placed around RpF Request objects
  /// to provide awaitable methods in async/await model.
  /// It intercepts the Process method 
  /// and allows marshaller to await the caller until
  /// the response arrives.
  /// </summary>
  public class RequestAsyncWrapper: RequestBase
  {
    /// <summary>
    /// Every request property is delegated to the wrapped request, so the wrapper looks like the
    /// inner request to the marshaller.
    /// </summary>
    private RequestBase m_inner;

    /// <summary>
    /// Completes the Task returned by WaitAsync; nothing shown here completes it.
    /// </summary>
    TaskCompletionSource<object[]> m_results;

    public RequestAsyncWrapper(RequestBase inner)
    {
      m_inner = inner;
      m_results = new TaskCompletionSource<object[]>();
    }

    public Task<object[]> WaitAsync()
    {
      return m_results.Task;
    }

    public override Argument[] Arguments { get { return m_inner.Arguments; } }
    public override System.Type ObjectType { get { return m_inner.ObjectType; } }
    public override System.Guid ObjectId { get { return m_inner.ObjectId; } }
    public override string Target { get { return m_inner.Target; } }
    public override bool IsEvent { get { return m_inner.IsEvent; } }
    public override bool IsEventCancel { get { return m_inner.IsEventCancel; } set { m_inner.IsEventCancel = value; } }
    public override bool IsSync { get { return m_inner.IsSync; } }
    public override bool IsOrdered { get { return m_inner.IsOrdered; } }

    /// <summary>
    /// Process and Schedule are overridden to do nothing, so the inner request's processing and
    /// thread scheduling are never invoked through the wrapper.
    /// </summary>
    public override void Process(IResponse i_response)
    {
    }

    public override void Schedule(IResponse i_response)
    {
    }

  }
}

namespace Ixlevik.RpFramework.Client
{
  /// <summary>
  /// Default Singleton used for RPF. TransactionFactory.Factory to access them at runtime
  /// </summary>
  public class DefaultTransactionFactory : TransactionFactory
  {
    public DefaultTransactionFactory()
    {
      // Constructing one installs it as the process-wide factory, replacing any previous instance.
      ms_factory = this;
    }
  }
}

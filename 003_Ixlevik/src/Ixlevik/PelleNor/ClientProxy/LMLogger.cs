namespace Ixlevik.PelleNor.ClientProxy
{
    /// <summary>
    /// The licence client's log: the logger shared with the licence daemon (Ixlevik.LMShared),
    /// under the names this library and its callers use.
    /// </summary>
    public interface ILMLogger : Ixlevik.LMShared.ILogger
    {
    }

    public class LMLogger : Ixlevik.LMShared.Logger, ILMLogger
    {
    }
}

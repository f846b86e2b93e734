/*
 * Wraps a single settable ILogger reference so it can be passed as an argument object.
 */
namespace Ixlevik.Platform.Logger.Interfaces
{
    public class TopLevelModuleRegisteredArgs
    {
        public ILogger Logger { get; set; }
    }
}

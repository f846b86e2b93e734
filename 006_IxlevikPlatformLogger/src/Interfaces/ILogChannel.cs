/*
 * Declares a log channel: its id, description and enabled flag.
 */
namespace Ixlevik.Platform.Logger.Interfaces
{
  public interface ILogChannel
  {
    string Id { get; }
    string Description { get; }
    bool Enable { get; }
  }
}

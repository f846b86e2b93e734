/*
 * Declares the handler raised when a top-level module is registered.
 */
namespace Ixlevik.Platform.Logger.Interfaces
{
  public delegate void TopLevelModuleRegisterHandle(object sender, TopLevelModuleRegisteredArgs args);
}

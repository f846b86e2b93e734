namespace Ixlevik.PelleNor.GUI.ViewModel
{
    /// <summary>
    /// A view model that tells its window whether it may close now.
    /// </summary>
    public interface ICanClose
    {
        bool CanClose { get; }
    }
}

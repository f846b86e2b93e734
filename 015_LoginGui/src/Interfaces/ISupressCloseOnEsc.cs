namespace LoginGui.Interfaces
{
    /// <summary>
    /// Marks a view that the Esc key does not close (its view model ignores CloseOnEscCommand).
    /// </summary>
    public interface ISupressCloseOnEsc
    {
    }
}

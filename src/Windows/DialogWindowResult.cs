namespace Anwesenheitsprüfung.Windows
{
    /// <summary>
    /// The button of a DialogWindow that was clicked.
    /// </summary>
    public enum DialogWindowResult
    {
        Ok,
        Yes,
        No,
        Cancel
    }
}

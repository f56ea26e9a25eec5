namespace Anwesenheitsprüfung.Windows
{
    /// <summary>
    /// Buttons a DialogWindow shows: OK alone, or Ja / Nein / Abbrechen.
    /// </summary>
    public enum DialogWindowMode
    {
        Ok,
        YesNoCancel
    }
}

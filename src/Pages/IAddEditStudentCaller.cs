namespace Anwesenheitsprüfung.Pages
{
    /// <summary>
    /// A page that opens AddEditStudentPage and is told when that page is done.
    /// </summary>
    public interface IAddEditStudentCaller
    {
        void Close(AddEditStudentPage sender);
    }
}

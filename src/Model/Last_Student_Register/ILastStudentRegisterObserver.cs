using System;

namespace Anwesenheitsprüfung.Model.Last_Student_Register
{
    /// <summary>
    /// Told by LastStudentRegister which student was registered last.
    /// </summary>
    interface ILastStudentRegisterObserver
    {
        void Notify(String lastStudent);
    }
}

/*
 * Keeps one process-wide last-student string and pushes it to every registered observer whenever
 * it is assigned. Subscribing also re-notifies all current observers, so a new subscriber gets the
 * current value at once, which is null before any assignment.
 */
using Anwesenheitsprüfung.Model.Last_Student_Register;
using System;
using System.Collections.Generic;


namespace Anwesenheitsprüfung.Controller
{
    class LastStudentRegister
    {
        private static String lastStudent;
        /// <summary>
        /// A set, so subscribing the same observer twice keeps one entry and it is notified once
        /// per change.
        /// </summary>
        private static HashSet<ILastStudentRegisterObserver> observers = new HashSet<ILastStudentRegisterObserver>(); 

        public static String LastStudent
        {
            get
            {
                return lastStudent;
            }
            set
            {
                // Observers are notified on every assignment, even when the value is unchanged.
                lastStudent = value;
                notifyListeners();
            }
        }

        private static void notifyListeners()
        {
            foreach (ILastStudentRegisterObserver observer in observers)
            {
                observer.Notify(lastStudent);
            }
        }

        public static void Subscribe(ILastStudentRegisterObserver observer)
        {
            observers.Add(observer);
            notifyListeners();
        }
    }
}

/*
 * Saves one student through Db, reads it back by its number, and checks that every field survives
 * the round trip and that the store then counts exactly one student.
 */
using System;
using Anwesenheitsprüfung.Model;
using Xunit;

namespace Anwesenheitsprüfung.Tests
{
    public class DatabaseTests : TestState
    {
        [Fact]
        public void AddedStudentComesBackWithEveryFieldAndIsCounted()
        {
            // The seconds matter: the equality check below fails if ScanDate loses them.
            var scanDate = new DateTime(2026, 12, 13, 9, 30, 15);
            // Both names hold an apostrophe, so the round trip also covers values with a quote in
            // them.
            Db.AddStudent(1234567, new Student
            {
                FirstName = "D'Arcy",
                LastName = "O'Neill",
                Comment = "Ausweis vergessen",
                PoVersion = "2015",
                Attendant = true,
                SignedIn = false,
                ScanDate = scanDate,
            });

            Student student = Db.GetStudent(1234567);

            Assert.Equal("D'Arcy", student.FirstName);
            Assert.Equal("O'Neill", student.LastName);
            Assert.Equal("Ausweis vergessen", student.Comment);
            Assert.Equal("2015", student.PoVersion);
            Assert.True(student.Attendant);
            Assert.False(student.SignedIn);
            Assert.Equal(scanDate, student.ScanDate);
            Assert.Equal(1, Db.TotalStudentCount);
        }
    }
}

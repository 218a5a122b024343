/*
 * Gives each test its own SQLite file under a new GUID name, creates both tables and seeds four
 * books and four notes, so keys 1 to 4 follow the order of each AddRange array. xUnit creates a
 * test class instance for every test and calls Dispose after it, which deletes the file.
 */
#region Using
using System;
using System.IO;
using Example;
#endregion
namespace Tests
{
    /// <summary> Новая база данных SQLite для каждого теста, с четырьмя книгами и четырьмя заметками </summary>
    public abstract class DatabaseTest : IDisposable
    {
        private readonly String file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");

        protected DatabaseTest()
        {
            using (var context = NewContext())
            {
                context.CreateTables();
                context.Books.AddRange(new[] { new Book { Title = "Anna Karenina", Pages = 864 }, new Book { Title = "War and Peace", Pages = 1225 }, new Book { Title = "The Nose", Pages = 40 }, new Book { Title = "Poor Folk", Pages = 200 } });
                context.Notes.AddRange(new[] { new Note { Text = "buy milk", Priority = 3 }, new Note { Text = "pay rent", Priority = 9 }, new Note { Text = "call mum", Priority = 5 }, new Note { Text = "read", Priority = 1 } });
                context.SaveChanges();
            }
        }

        protected LibraryContext NewContext()
        {
            return new LibraryContext(file);
        }

        public void Dispose()
        {
            File.Delete(file);
        }
    }
}

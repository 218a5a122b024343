/*
 * Runs every repository operation against a temporary SQLite file and prints each call with its
 * result to the console, first for books through RepositoryBase<Book, Int64> and then for notes
 * through RepositoryBase<Note>. Main recreates the file and its tables, and RunBooks and RunNotes
 * then share that file. Each stage opens a new context, so later stages see only what earlier ones
 * saved. Every stage relies on keys 1 to 4 being assigned in the order the first stage adds the
 * rows. BooksInDatabase and NotesInDatabase read the table through a separate context to show what
 * was written.
 */
#region Using
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
#endregion
namespace Example
{
    /// <summary> Пример: каждая операция репозитория в обоих семействах над файлом SQLite </summary>
    public static class Program
    {
        /// <summary>
        /// One fixed path in the temp folder, used on every run; Main deletes it before and after
        /// so each run starts from an empty database.
        /// </summary>
        private static readonly String file = Path.Combine(Path.GetTempPath(), "brinebex-example.db");

        public static void Main()
        {
            // File.Delete does nothing when the file is missing, so a first run works; removing a
            // leftover file matters because CreateTables issues plain CREATE TABLE statements that
            // fail if the tables already exist.
            File.Delete(file);
            using (var context = new LibraryContext(file))
            {
                // The context is registered with a null initializer, so nothing creates the schema
                // unless this call does.
                context.CreateTables();
            }
            RunBooks();
            RunNotes();
            File.Delete(file);
        }

        #region RepositoryBase<Book, Int64>
        private static void RunBooks()
        {
            Console.WriteLine("RepositoryBase<Book, Int64>");
            using (var books = new BookRepository(new LibraryContext(file)))
            {
                // The empty table's AUTOINCREMENT keys start at 1, and later stages address Anna
                // Karenina as 1, The Nose as 3 and Poor Folk as 4, which assumes the rows are
                // inserted in this order.
                Book anna = books.Add(new Book { Title = "Anna Karenina", Pages = 864 });
                IEnumerable<Book> more = books.AddSet(new[] { new Book { Title = "War and Peace", Pages = 1225 }, new Book { Title = "The Nose", Pages = 40 }, new Book { Title = "Poor Folk", Pages = 200 } });
                books.SaveChanges();
                // more is enumerated only here, after SaveChanges, and Show sorts by ID, so the
                // list reads 1 to 4 whatever order Append gives.
                Print("Add, AddSet, SaveChanges: keys", Show(more.Append(anna)));
                Print("FindByKey(2)", Show(books.FindByKey(2)));
                Print("FindByKey(99)", Show(books.FindByKey(99)));
                Print("Find(new PagesAtLeast(300))", Show(books.Find(new PagesAtLeast(300))));
                Print("Find(b => b.Pages < 300)", Show(books.Find(b => b.Pages < 300)));
                // Only War and Peace (1225 pages) reaches 1000; The Nose is matched by title
                // alone, and no book exceeds 5000, so the third FindOne shows the no-match case.
                Print("FindOne(new PagesAtLeast(1000))", Show(books.FindOne(new PagesAtLeast(1000))));
                Print("FindOne(b => b.Title == \"The Nose\")", Show(books.FindOne(b => b.Title == "The Nose")));
                Print("FindOne(b => b.Pages > 5000)", Show(books.FindOne(b => b.Pages > 5000)));
                Print("GetAll", Show(books.GetAll()));
            }
            // A fresh context tracks nothing, so new detached objects with keys 3, 1 and 4 can be
            // passed in without colliding with entities loaded in the block above; each carries
            // every column, setting pages to 44, 900 and 210.
            using (var books = new BookRepository(new LibraryContext(file)))
            {
                books.Update(new Book { ID = 3, Title = "The Nose", Pages = 44 });
                books.UpdateSet(new[] { new Book { ID = 1, Title = "Anna Karenina", Pages = 900 }, new Book { ID = 4, Title = "Poor Folk", Pages = 210 } });
                books.SaveChanges();
                Print("Update(3), UpdateSet(1, 4), detached", BooksInDatabase());
            }
            using (var books = new BookRepository(new LibraryContext(file)))
            {
                // The values match the row as it now stands, so after attaching only the title
                // edit made afterwards is saved, turning The Nose into The Overcoat.
                var nose = new Book { ID = 3, Title = "The Nose", Pages = 44 };
                books.Attach(nose);
                nose.Title = "The Overcoat";
                books.SaveChanges();
                Print("Attach(3), edit the title", BooksInDatabase());
            }
            using (var books = new BookRepository(new LibraryContext(file)))
            {
                // A stub holding only the key identifies row 3; its other columns stay at their
                // defaults.
                books.Delete(new Book { ID = 3 });
                books.SaveChanges();
                Print("Delete(3)", BooksInDatabase());
                // This entity is loaded first, so the context already tracks the object it is
                // asked to delete.
                books.Delete(new[] { books.FindByKey(4) });
                books.SaveChanges();
                Print("Delete(set of 4)", BooksInDatabase());
                // After the two single deletions only rows 1 and 2 remain; War and Peace is the
                // one at 1000 pages or more, leaving Anna Karenina for the predicate, which
                // empties the table.
                books.Delete(new PagesAtLeast(1000));
                books.SaveChanges();
                Print("Delete(new PagesAtLeast(1000))", BooksInDatabase());
                books.Delete(b => b.Title == "Anna Karenina");
                books.SaveChanges();
                Print("Delete(b => b.Title == \"Anna Karenina\")", BooksInDatabase());
                try
                {
                    books.Add(null);
                }
                catch (ArgumentNullException)
                {
                    Print("Add(null)", "ArgumentNullException");
                }
            }
            // Not wrapped in using, because disposing the repository is what disposes this
            // context; the query below shows it.
            var context = new LibraryContext(file);
            new BookRepository(context).Dispose();
            try
            {
                // Any query on a disposed DbContext throws InvalidOperationException, and Count
                // forces one.
                context.Books.Count();
            }
            catch (InvalidOperationException)
            {
                Print("Dispose, then use the context", "InvalidOperationException: context disposed");
            }
        }

        private static String Show(Book book)
        {
            // Formats a book as ID:Title(Pages), e.g. 3:The Nose(40), or as null when nothing was
            // found.
            return book == null ? "null" : $"{book.ID}:{book.Title}({book.Pages})";
        }

        private static String Show(IEnumerable<Book> books)
        {
            return "[" + String.Join(", ", books.OrderBy(b => b.ID).Select(Show)) + "]";
        }

        private static String BooksInDatabase()
        {
            // A separate context reads the table itself rather than the repository's tracked
            // objects, so the result shows what SaveChanges actually wrote.
            using (var context = new LibraryContext(file))
            {
                return "rows " + Show(context.Books.ToList());
            }
        }
        #endregion

        #region RepositoryBase<Note>
        /// <summary>
        /// Repeats the book sequence on the notes table with no key type argument, assuming the key
        /// order 1 buy milk, 2 pay rent, 3 call mum, 4 read.
        /// </summary>
        private static void RunNotes()
        {
            Console.WriteLine("RepositoryBase<Note>");
            using (var notes = new NoteRepository(new LibraryContext(file)))
            {
                Note milk = notes.Add(new Note { Text = "buy milk", Priority = 3 });
                IEnumerable<Note> more = notes.AddSet(new[] { new Note { Text = "pay rent", Priority = 9 }, new Note { Text = "call mum", Priority = 5 }, new Note { Text = "read", Priority = 1 } });
                notes.SaveChanges();
                Print("Add, AddSet, SaveChanges: keys", Show(more.Append(milk)));
                Print("FindByKey(2)", Show(notes.FindByKey(2)));
                Print("FindByKey(99)", Show(notes.FindByKey(99)));
                // Priority 5 or more selects pay rent (9) and call mum (5), below 5 selects buy
                // milk and read, only pay rent reaches 9, and none exceeds 10.
                Print("Find(new PriorityAtLeast(5))", Show(notes.Find(new PriorityAtLeast(5))));
                Print("Find(n => n.Priority < 5)", Show(notes.Find(n => n.Priority < 5)));
                Print("FindOne(new PriorityAtLeast(9))", Show(notes.FindOne(new PriorityAtLeast(9))));
                Print("FindOne(n => n.Text == \"read\")", Show(notes.FindOne(n => n.Text == "read")));
                Print("FindOne(n => n.Priority > 10)", Show(notes.FindOne(n => n.Priority > 10)));
                Print("GetAll", Show(notes.GetAll()));
            }
            // A new context again, so the detached notes 3, 1 and 4 don't collide with tracked
            // ones; their priorities become 6, 4 and 2.
            using (var notes = new NoteRepository(new LibraryContext(file)))
            {
                notes.Update(new Note { ID = 3, Text = "call mum", Priority = 6 });
                notes.UpdateSet(new[] { new Note { ID = 1, Text = "buy milk", Priority = 4 }, new Note { ID = 4, Text = "read", Priority = 2 } });
                notes.SaveChanges();
                Print("Update(3), UpdateSet(1, 4), detached", NotesInDatabase());
            }
            using (var notes = new NoteRepository(new LibraryContext(file)))
            {
                var mum = new Note { ID = 3, Text = "call mum", Priority = 6 };
                notes.Attach(mum);
                mum.Text = "call dad";
                notes.SaveChanges();
                Print("Attach(3), edit the text", NotesInDatabase());
            }
            using (var notes = new NoteRepository(new LibraryContext(file)))
            {
                notes.Delete(new Note { ID = 3 });
                notes.SaveChanges();
                Print("Delete(3)", NotesInDatabase());
                notes.Delete(new[] { notes.FindByKey(4) });
                notes.SaveChanges();
                Print("Delete(set of 4)", NotesInDatabase());
                // Once 3 and 4 are gone, pay rent (9) is the only match, leaving buy milk for the
                // predicate delete that empties the table.
                notes.Delete(new PriorityAtLeast(9));
                notes.SaveChanges();
                Print("Delete(new PriorityAtLeast(9))", NotesInDatabase());
                notes.Delete(n => n.Text == "buy milk");
                notes.SaveChanges();
                Print("Delete(n => n.Text == \"buy milk\")", NotesInDatabase());
                try
                {
                    notes.Add(null);
                }
                catch (ArgumentNullException)
                {
                    Print("Add(null)", "ArgumentNullException");
                }
            }
            var context = new LibraryContext(file);
            new NoteRepository(context).Dispose();
            try
            {
                context.Notes.Count();
            }
            catch (InvalidOperationException)
            {
                Print("Dispose, then use the context", "InvalidOperationException: context disposed");
            }
        }

        private static String Show(Note note)
        {
            return note == null ? "null" : $"{note.ID}:{note.Text}[{note.Priority}]";
        }

        private static String Show(IEnumerable<Note> notes)
        {
            return "[" + String.Join(", ", notes.OrderBy(n => n.ID).Select(Show)) + "]";
        }

        private static String NotesInDatabase()
        {
            using (var context = new LibraryContext(file))
            {
                return "rows " + Show(context.Notes.ToList());
            }
        }
        #endregion

        private static void Print(String jobPar, String resultPar)
        {
            // The job text is left-aligned in a 44-character column so the results line up; a
            // longer label pushes its result to the right.
            Console.WriteLine("  {0,-44} {1}", jobPar, resultPar);
        }
    }
}

/*
 * xUnit tests for a repository derived from RepositoryBase<Note>, mirroring the book tests on the
 * notes table seeded as 1 buy milk, 2 pay rent, 3 call mum and 4 read. Each test acts through one
 * repository and then reads the committed rows through Rows, which opens its own context, so
 * pending changes stay invisible until SaveChanges. Rows sorts by text and Keys by ID, so the
 * expected strings don't depend on query order.
 */
#region Using
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using BrineBex.Infrastructure.RepositoryFramework.EntityFrameworkPOCO;
using Example;
using Xunit;
#endregion
namespace Tests
{
    /// <summary> Задачи репозитория с ключом Int64: RepositoryBase&lt;Note&gt; </summary>
    public class NoteRepositoryTests : DatabaseTest
    {
        /// <summary>
        /// The seeded notes as Rows formats them: sorted by text, each as Text:Priority.
        /// </summary>
        private const String Seeded = "buy milk:3, call mum:5, pay rent:9, read:1";

        /// <summary> Строки таблицы, прочитанные через новый контекст </summary>
        private String Rows()
        {
            using (var context = NewContext())
            {
                // ToList runs the ordered query before the strings are built in memory.
                return String.Join(", ", context.Notes.OrderBy(n => n.Text).ToList().Select(n => n.Text + ":" + n.Priority));
            }
        }

        private static String Keys(IEnumerable<Note> notesPar)
        {
            // IDs sorted ascending and joined with commas, e.g. 2,3,5.
            return String.Join(",", notesPar.Select(n => n.ID).OrderBy(id => id));
        }

        [Fact]
        public void FindByKey_GivesTheEntityOrNull()
        {
            using (var notes = new NoteRepository(NewContext()))
            {
                // Key 2 is pay rent, the second note seeded; key 99 has no row.
                Assert.Equal("pay rent", notes.FindByKey(2)?.Text);
                Assert.Null(notes.FindByKey(99));
            }
        }

        /// <summary>
        /// Both queries are created before fix tap (priority 7) is added through another context,
        /// yet it must appear as key 5, so Find has to defer its query and filter in SQL. The
        /// expected keys are 2 (9), 3 (5) and 5 (7) at priority 5 or more, and 1 (3) and 4 (1)
        /// below 5.
        /// </summary>
        [Fact]
        public void Find_FiltersInSqlWhenEnumerated()
        {
            using (var notes = new NoteRepository(NewContext()))
            {
                var sql = new StringBuilder();
                notes.Context.Database.Log = s => sql.Append(s);
                IEnumerable<Note> urgent = notes.Find(new PriorityAtLeast(5));
                IEnumerable<Note> calm = notes.Find(n => n.Priority < 5);
                using (var other = NewContext())
                {
                    other.Notes.Add(new Note { Text = "fix tap", Priority = 7 });
                    other.SaveChanges();
                }
                Assert.Equal("2,3,5", Keys(urgent));
                Assert.Contains("WHERE", sql.ToString());
                // Cleared so the next WHERE check sees only the second query's SQL.
                sql.Clear();
                Assert.Equal("1,4", Keys(calm));
                Assert.Contains("WHERE", sql.ToString());
            }
        }

        /// <summary>
        /// Only pay rent reaches 9 and the text read is unique, so each of those gives one note;
        /// nothing exceeds 10, which gives null; priority 5 or more and below 5 each match two
        /// notes, which must throw.
        /// </summary>
        [Fact]
        public void FindOne_GivesTheOneMatchNullForNoneAndThrowsForSeveral()
        {
            using (var notes = new NoteRepository(NewContext()))
            {
                Assert.Equal(2, notes.FindOne(new PriorityAtLeast(9))?.ID);
                Assert.Equal(4, notes.FindOne(n => n.Text == "read")?.ID);
                Assert.Null(notes.FindOne(new PriorityAtLeast(10)));
                Assert.Null(notes.FindOne(n => n.Priority > 10));
                Assert.Throws<InvalidOperationException>(() => notes.FindOne(new PriorityAtLeast(5)));
                Assert.Throws<InvalidOperationException>(() => notes.FindOne(n => n.Priority < 5));
            }
        }

        [Fact]
        public void GetAll_GivesEveryEntity()
        {
            using (var notes = new NoteRepository(NewContext()))
            {
                Assert.Equal("1,2,3,4", Keys(notes.GetAll()));
            }
        }

        [Fact]
        public void AddAndAddSet_AreWrittenOnSaveChangesWithTheirKeys()
        {
            using (var notes = new NoteRepository(NewContext()))
            {
                // Keys continue after the four seeded notes: 5 for fix tap, then 6 and 7 for the
                // set, read only after SaveChanges.
                Note tap = notes.Add(new Note { Text = "fix tap", Priority = 7 });
                List<Note> set = notes.AddSet(new[] { new Note { Text = "walk", Priority = 2 }, new Note { Text = "vote", Priority = 8 } }).ToList();
                notes.SaveChanges();
                Assert.Equal(5, tap.ID);
                Assert.Equal("6,7", Keys(set));
            }
            Assert.Equal("buy milk:3, call mum:5, fix tap:7, pay rent:9, read:1, vote:8, walk:2", Rows());
        }

        /// <summary>
        /// Update must overwrite every column: note 3's text changes too, and note 4 becomes write.
        /// </summary>
        [Fact]
        public void UpdateAndUpdateSet_WriteEveryColumnOfDetachedEntities()
        {
            using (var notes = new NoteRepository(NewContext()))
            {
                notes.Update(new Note { ID = 3, Text = "call dad", Priority = 6 });
                notes.UpdateSet(new[] { new Note { ID = 1, Text = "buy milk", Priority = 4 }, new Note { ID = 4, Text = "write", Priority = 2 } });
                notes.SaveChanges();
            }
            Assert.Equal("buy milk:4, call dad:6, pay rent:9, write:2", Rows());
        }

        [Fact]
        public void Delete_RemovesOneASetAndWhatASpecificationOrPredicateSelects()
        {
            using (var notes = new NoteRepository(NewContext()))
            {
                // Key-only stubs delete 3 and 4; the specification then catches pay rent, the only
                // note at priority 9 or more, leaving buy milk.
                notes.Delete(new Note { ID = 3 });
                notes.Delete(new[] { new Note { ID = 4 } });
                notes.Delete(new PriorityAtLeast(9));
                notes.SaveChanges();
                Assert.Equal("buy milk:3", Rows());
                // All priorities are positive, so this empties the table.
                notes.Delete(n => n.Priority > 0);
                notes.SaveChanges();
            }
            Assert.Equal("", Rows());
        }

        /// <summary>
        /// The attached object counts as unchanged, so its stale text is never saved; only the
        /// Priority edit made afterwards is written, giving call mum:6.
        /// </summary>
        [Fact]
        public void Attach_TracksUnchangedAndSavesOnlyLaterEdits()
        {
            using (var notes = new NoteRepository(NewContext()))
            {
                var mum = new Note { ID = 3, Text = "stale text", Priority = 5 };
                notes.Attach(mum);
                mum.Priority = 6;
                notes.SaveChanges();
            }
            Assert.Equal("buy milk:3, call mum:6, pay rent:9, read:1", Rows());
        }

        [Fact]
        public void SaveChanges_WritesAllPendingChangesAtOnce()
        {
            using (var notes = new NoteRepository(NewContext()))
            {
                notes.Add(new Note { Text = "fix tap", Priority = 7 });
                notes.Update(new Note { ID = 1, Text = "buy milk", Priority = 4 });
                notes.Delete(new Note { ID = 3 });
                // Seen through another context before SaveChanges, the add, update and delete must
                // not show yet.
                Assert.Equal(Seeded, Rows());
                notes.SaveChanges();
            }
            Assert.Equal("buy milk:4, fix tap:7, pay rent:9, read:1", Rows());
        }

        [Fact]
        public void Dispose_DisposesTheContext()
        {
            // Left outside using because the repository must dispose it; querying a disposed
            // context throws InvalidOperationException.
            var context = NewContext();
            new NoteRepository(context).Dispose();
            Assert.Throws<InvalidOperationException>(() => context.Notes.Count());
        }

        /// <summary>
        /// Every null argument must be refused before any SQL is sent, which the empty log
        /// confirms.
        /// </summary>
        [Fact]
        public void EveryMethodRefusesNullBeforeTouchingTheDatabase()
        {
            Assert.Throws<ArgumentNullException>(() => new NoteRepository(null));
            using (var notes = new NoteRepository(NewContext()))
            {
                var sql = new StringBuilder();
                notes.Context.Database.Log = s => sql.Append(s);
                // Typed nulls select the specification and predicate overloads; an untyped null
                // would be ambiguous.
                var specification = (ISpecification<Note>)null;
                var predicate = (Expression<Func<Note, Boolean>>)null;
                Assert.Throws<ArgumentNullException>(() => notes.Find(specification));
                Assert.Throws<ArgumentNullException>(() => notes.Find(predicate));
                Assert.Throws<ArgumentNullException>(() => notes.FindOne(specification));
                Assert.Throws<ArgumentNullException>(() => notes.FindOne(predicate));
                Assert.Throws<ArgumentNullException>(() => notes.Add(null));
                Assert.Throws<ArgumentNullException>(() => notes.AddSet(null));
                Assert.Throws<ArgumentNullException>(() => notes.Update(null));
                Assert.Throws<ArgumentNullException>(() => notes.UpdateSet(null));
                Assert.Throws<ArgumentNullException>(() => notes.Delete((Note)null));
                Assert.Throws<ArgumentNullException>(() => notes.Delete((IEnumerable<Note>)null));
                Assert.Throws<ArgumentNullException>(() => notes.Delete(specification));
                Assert.Throws<ArgumentNullException>(() => notes.Delete(predicate));
                Assert.Throws<ArgumentNullException>(() => notes.Attach(null));
                Assert.Equal("", sql.ToString());
            }
        }
    }
}

/*
 * xUnit tests that pin down what a repository derived from RepositoryBase<Book, Int64> must do.
 * Each test runs on the fresh database DatabaseTest seeds with keys 1 Anna Karenina, 2 War and
 * Peace, 3 The Nose and 4 Poor Folk. Each test acts through one repository and then checks the
 * table through Rows, which opens its own context, so the assertions see committed rows rather
 * than tracked objects. Keys and Rows sort their output, so the expected strings don't depend on
 * query order.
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
    /// <summary> Задачи репозитория с обобщенным ключом: RepositoryBase&lt;Book, Int64&gt; </summary>
    public class BookRepositoryTests : DatabaseTest
    {
        /// <summary>
        /// The four seeded rows as Rows formats them: sorted by title, each as Title:Pages.
        /// </summary>
        private const String Seeded = "Anna Karenina:864, Poor Folk:200, The Nose:40, War and Peace:1225";

        /// <summary> Строки таблицы, прочитанные через новый контекст </summary>
        private String Rows()
        {
            using (var context = NewContext())
            {
                // ToList runs the ordered query first, so the Title:Pages strings are built in
                // memory.
                return String.Join(", ", context.Books.OrderBy(b => b.Title).ToList().Select(b => b.Title + ":" + b.Pages));
            }
        }

        private static String Keys(IEnumerable<Book> booksPar)
        {
            // IDs sorted and joined with commas and no spaces, e.g. 1,2,5.
            return String.Join(",", booksPar.Select(b => b.ID).OrderBy(id => id));
        }

        [Fact]
        public void FindByKey_GivesTheEntityOrNull()
        {
            using (var books = new BookRepository(NewContext()))
            {
                // Key 2 is War and Peace because it was seeded second; the null-conditional keeps
                // a missing result from throwing before the assertion.
                Assert.Equal("War and Peace", books.FindByKey(2)?.Title);
                Assert.Null(books.FindByKey(99));
            }
        }

        /// <summary>
        /// Dead Souls (352 pages) is inserted through another context after both Find calls, yet it
        /// must appear as key 5 among books of 300 pages or more, so Find has to defer its query
        /// until enumeration. The expected keys are 1 (864), 2 (1225) and 5 (352), and for the thin
        /// books 3 (40) and 4 (200). A WHERE in the log shows that the filter runs in SQL.
        /// </summary>
        [Fact]
        public void Find_FiltersInSqlWhenEnumerated()
        {
            using (var books = new BookRepository(NewContext()))
            {
                var sql = new StringBuilder();
                // Database.Log receives the SQL text of every command the context runs.
                books.Context.Database.Log = s => sql.Append(s);
                IEnumerable<Book> thick = books.Find(new PagesAtLeast(300));
                IEnumerable<Book> thin = books.Find(b => b.Pages < 300);
                using (var other = NewContext())
                {
                    other.Books.Add(new Book { Title = "Dead Souls", Pages = 352 });
                    other.SaveChanges();
                }
                Assert.Equal("1,2,5", Keys(thick));
                Assert.Contains("WHERE", sql.ToString());
                // Cleared so the second WHERE check can pass only on the second query's own SQL.
                sql.Clear();
                Assert.Equal("3,4", Keys(thin));
                Assert.Contains("WHERE", sql.ToString());
            }
        }

        /// <summary>
        /// FindOne must give the single match, null for none, and InvalidOperationException for two
        /// or more: 300 pages or more matches 1 and 2, under 300 matches 3 and 4, while only key 2
        /// reaches 1000.
        /// </summary>
        [Fact]
        public void FindOne_GivesTheOneMatchNullForNoneAndThrowsForSeveral()
        {
            using (var books = new BookRepository(NewContext()))
            {
                Assert.Equal(2, books.FindOne(new PagesAtLeast(1000))?.ID);
                Assert.Equal(3, books.FindOne(b => b.Title == "The Nose")?.ID);
                Assert.Null(books.FindOne(new PagesAtLeast(5000)));
                Assert.Null(books.FindOne(b => b.Pages > 5000));
                Assert.Throws<InvalidOperationException>(() => books.FindOne(new PagesAtLeast(300)));
                Assert.Throws<InvalidOperationException>(() => books.FindOne(b => b.Pages < 300));
            }
        }

        [Fact]
        public void GetAll_GivesEveryEntity()
        {
            using (var books = new BookRepository(NewContext()))
            {
                Assert.Equal("1,2,3,4", Keys(books.GetAll()));
            }
        }

        /// <summary>
        /// New keys continue after the four seeded ones, so Dead Souls gets 5 and the set 6 and 7;
        /// the IDs are checked only after SaveChanges has assigned them.
        /// </summary>
        [Fact]
        public void AddAndAddSet_AreWrittenOnSaveChangesWithTheirKeys()
        {
            using (var books = new BookRepository(NewContext()))
            {
                Book souls = books.Add(new Book { Title = "Dead Souls", Pages = 352 });
                // ToList captures the added objects now, so the keys read below come from these
                // same instances.
                List<Book> set = books.AddSet(new[] { new Book { Title = "Mother", Pages = 300 }, new Book { Title = "Ward No. 6", Pages = 60 } }).ToList();
                books.SaveChanges();
                Assert.Equal(5, souls.ID);
                Assert.Equal("6,7", Keys(set));
            }
            Assert.Equal("Anna Karenina:864, Dead Souls:352, Mother:300, Poor Folk:200, The Nose:40, War and Peace:1225, Ward No. 6:60", Rows());
        }

        /// <summary>
        /// Update must write every column of a detached object: book 3 gets a new title as well as
        /// new pages, and book 4 becomes White Nights.
        /// </summary>
        [Fact]
        public void UpdateAndUpdateSet_WriteEveryColumnOfDetachedEntities()
        {
            using (var books = new BookRepository(NewContext()))
            {
                books.Update(new Book { ID = 3, Title = "The Overcoat", Pages = 44 });
                books.UpdateSet(new[] { new Book { ID = 1, Title = "Anna Karenina", Pages = 900 }, new Book { ID = 4, Title = "White Nights", Pages = 80 } });
                books.SaveChanges();
            }
            Assert.Equal("Anna Karenina:900, The Overcoat:44, War and Peace:1225, White Nights:80", Rows());
        }

        [Fact]
        public void Delete_RemovesOneASetAndWhatASpecificationOrPredicateSelects()
        {
            using (var books = new BookRepository(NewContext()))
            {
                // Stubs carrying only a key identify rows 3 and 4; the specification then removes
                // War and Peace, the only book of 1000 pages or more.
                books.Delete(new Book { ID = 3 });
                books.Delete(new[] { new Book { ID = 4 } });
                books.Delete(new PagesAtLeast(1000));
                books.SaveChanges();
                Assert.Equal("Anna Karenina:864", Rows());
                // Every book has positive pages, so this clears the table.
                books.Delete(b => b.Pages > 0);
                books.SaveChanges();
            }
            Assert.Equal("", Rows());
        }

        /// <summary>
        /// Attach must treat the object as matching the database, so its stale title is never
        /// written; only the later Pages edit reaches the row, giving The Nose:44.
        /// </summary>
        [Fact]
        public void Attach_TracksUnchangedAndSavesOnlyLaterEdits()
        {
            using (var books = new BookRepository(NewContext()))
            {
                var nose = new Book { ID = 3, Title = "stale title", Pages = 40 };
                books.Attach(nose);
                nose.Pages = 44;
                books.SaveChanges();
            }
            Assert.Equal("Anna Karenina:864, Poor Folk:200, The Nose:44, War and Peace:1225", Rows());
        }

        [Fact]
        public void SaveChanges_WritesAllPendingChangesAtOnce()
        {
            using (var books = new BookRepository(NewContext()))
            {
                books.Add(new Book { Title = "Dead Souls", Pages = 352 });
                books.Update(new Book { ID = 1, Title = "Anna Karenina", Pages = 900 });
                books.Delete(new Book { ID = 3 });
                // Read through another context before SaveChanges, so none of the three pending
                // changes may be visible yet.
                Assert.Equal(Seeded, Rows());
                books.SaveChanges();
            }
            Assert.Equal("Anna Karenina:900, Dead Souls:352, Poor Folk:200, War and Peace:1225", Rows());
        }

        [Fact]
        public void Dispose_DisposesTheContext()
        {
            // No using, since the repository's Dispose must dispose this context; any query on a
            // disposed DbContext throws InvalidOperationException.
            var context = NewContext();
            new BookRepository(context).Dispose();
            Assert.Throws<InvalidOperationException>(() => context.Books.Count());
        }

        /// <summary>
        /// Each argument check must fire before any query; the log, which would record every
        /// command sent, has to stay empty.
        /// </summary>
        [Fact]
        public void EveryMethodRefusesNullBeforeTouchingTheDatabase()
        {
            Assert.Throws<ArgumentNullException>(() => new BookRepository(null));
            using (var books = new BookRepository(NewContext()))
            {
                var sql = new StringBuilder();
                books.Context.Database.Log = s => sql.Append(s);
                // Typed nulls select the specification and predicate overloads; a bare null would
                // be ambiguous between them.
                var specification = (ISpecification<Book, Int64>)null;
                var predicate = (Expression<Func<Book, Boolean>>)null;
                Assert.Throws<ArgumentNullException>(() => books.Find(specification));
                Assert.Throws<ArgumentNullException>(() => books.Find(predicate));
                Assert.Throws<ArgumentNullException>(() => books.FindOne(specification));
                Assert.Throws<ArgumentNullException>(() => books.FindOne(predicate));
                Assert.Throws<ArgumentNullException>(() => books.Add(null));
                Assert.Throws<ArgumentNullException>(() => books.AddSet(null));
                Assert.Throws<ArgumentNullException>(() => books.Update(null));
                Assert.Throws<ArgumentNullException>(() => books.UpdateSet(null));
                Assert.Throws<ArgumentNullException>(() => books.Delete((Book)null));
                Assert.Throws<ArgumentNullException>(() => books.Delete((IEnumerable<Book>)null));
                Assert.Throws<ArgumentNullException>(() => books.Delete(specification));
                Assert.Throws<ArgumentNullException>(() => books.Delete(predicate));
                Assert.Throws<ArgumentNullException>(() => books.Attach(null));
                Assert.Equal("", sql.ToString());
            }
        }
    }
}

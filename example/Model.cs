#region Using
using System;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Common;
using System.Data.SQLite;
using System.Data.SQLite.EF6;
using System.Linq.Expressions;
using BrineBex.Infrastructure.RepositoryFramework.EntityFrameworkPOCO;
#endregion
namespace Example
{
    /// <summary> Регистрирует поставщика SQLite для Entity Framework в коде </summary>
    public class SQLiteConfiguration : DbConfiguration
    {
        public SQLiteConfiguration()
        {
            SetProviderFactory("System.Data.SQLite", SQLiteFactory.Instance);
            SetProviderFactory("System.Data.SQLite.EF6", SQLiteProviderFactory.Instance);
            SetProviderServices("System.Data.SQLite", (DbProviderServices)SQLiteProviderFactory.Instance.GetService(typeof(DbProviderServices)));
        }
    }

    /// <summary> Книга: сущность с обобщенным ключом </summary>
    public class Book : IRepositoryCompatible<Int64>
    {
        public Int64 ID { get; set; }
        public String Title { get; set; }
        public Int32 Pages { get; set; }
    }

    /// <summary> Заметка: сущность с ключом Int64 </summary>
    public class Note : IRepositoryCompatible
    {
        public Int64 ID { get; set; }
        public String Text { get; set; }
        public Int32 Priority { get; set; }
    }

    /// <summary> Контекст соединения с файлом базы данных SQLite </summary>
    [DbConfigurationType(typeof(SQLiteConfiguration))]
    public class LibraryContext : DbContext
    {
        static LibraryContext()
        {
            Database.SetInitializer<LibraryContext>(null);
        }

        public LibraryContext(String fileNamePar)
            : base(new SQLiteConnection("Data Source=" + fileNamePar), true)
        {
        }

        public DbSet<Book> Books { get; set; }
        public DbSet<Note> Notes { get; set; }

        /// <summary> Создает таблицы в новой базе данных </summary>
        public void CreateTables()
        {
            Database.ExecuteSqlCommand("CREATE TABLE Books (ID INTEGER PRIMARY KEY AUTOINCREMENT, Title TEXT, Pages INT NOT NULL)");
            Database.ExecuteSqlCommand("CREATE TABLE Notes (ID INTEGER PRIMARY KEY AUTOINCREMENT, Text TEXT, Priority INT NOT NULL)");
        }
    }

    /// <summary> Репозиторий книг (обобщенный ключ) </summary>
    public class BookRepository : RepositoryBase<Book, Int64>
    {
        public BookRepository(DbContext contextPar) : base(contextPar)
        {
        }
    }

    /// <summary> Репозиторий заметок (ключ Int64) </summary>
    public class NoteRepository : RepositoryBase<Note>
    {
        public NoteRepository(DbContext contextPar) : base(contextPar)
        {
        }
    }

    /// <summary> Спецификация: книги не короче заданного числа страниц </summary>
    public class PagesAtLeast : ISpecification<Book, Int64>
    {
        private readonly Int32 pages;

        public PagesAtLeast(Int32 pagesPar)
        {
            pages = pagesPar;
        }

        public Expression<Func<Book, Boolean>> IsSatisfied
        {
            get { return book => book.Pages >= pages; }
        }
    }

    /// <summary> Спецификация: заметки с приоритетом не ниже заданного </summary>
    public class PriorityAtLeast : ISpecification<Note>
    {
        private readonly Int32 priority;

        public PriorityAtLeast(Int32 priorityPar)
        {
            priority = priorityPar;
        }

        public Expression<Func<Note, Boolean>> IsSatisfied
        {
            get { return note => note.Priority >= priority; }
        }
    }
}

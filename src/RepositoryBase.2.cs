using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using System.Linq.Expressions;

using System.Data.Entity;
using System.Data.Entity.Core.Objects;

namespace BrineBex.Infrastructure.RepositoryFramework.EntityFrameworkPOCO
{
    /// <summary> Базовый класс для репозитория </summary>
    /// <typeparam name="TSource"> Тип сущности с которой работает репозиторий </typeparam>
    public abstract class RepositoryBase<TSource> : IDisposable, IRepository<TSource>
        where TSource : class, IRepositoryCompatible
    {
        #region Private fields

        /// <summary>
        /// Контекст соединения с базой данных
        /// </summary>
        private readonly DbContext objectContext;

        /// <summary>
        /// Набор сущностей контекста соединения
        /// </summary>
        private readonly DbSet<TSource> entitySet;

        #endregion

        #region Constructor

        /// <summary> Конструктор инициализирующий объекты контекста и набора сущностей </summary>
        /// <param name="contextPar"> Контекст соединения с базой данных </param>
        public RepositoryBase(DbContext contextPar)
        {
            // Проверяем полученный объект
            if (contextPar == null) throw new ArgumentNullException("Не инициализирован контекст соединения с базой данных");

            // Запоминаем контекст соединения с базой данных
            this.objectContext = contextPar;

            // Получаем набор сущностей контекста соединения
            this.entitySet = this.objectContext.Set<TSource>();
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Контекст соединения с указанной базой данных
        /// </summary>
        public DbContext Context
        {
            // The repository owns this context: Dispose also disposes it, so repositories that
            // share one context stop working together once any of them is disposed.
            get { return this.objectContext; }
        }

        /// <summary>
        /// Набор сущностей контекста соединения
        /// </summary>
        public DbSet<TSource> EntitySet
        {
            // Writes through this set bypass the null checks of the repository methods but land in
            // the same context and are saved by the same SaveChanges.
            get { return this.entitySet; }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Метод получения запроса
        /// </summary>
        /// <returns> Запрос на выборку сущностей </returns>
        public IQueryable<TSource> GetQuery()
        {
            if (this.entitySet == null) throw new ArgumentNullException("Попытка обращения к неинициализированному набору сущностей");

            // Возвращаем запрос
            return this.entitySet;
        }

        /// <summary>
        /// Метод поиска по первичному ключу
        /// </summary>
        /// <param name="keyPar"> Первичный ключ </param>
        /// <returns> Найденная сущность </returns>
        public virtual TSource FindByKey(Int64 keyPar)
        {
            // AsParallel turns the query into an in-memory PLINQ query, so every row of the set is
            // loaded and the key is compared on the client. SingleOrDefault returns null when no
            // row has the key and throws when more than one does.
            return GetQuery().AsParallel().SingleOrDefault(x => x.ID == keyPar);
        }

        /// <summary>
        /// Метод поиска по спецификации
        /// </summary>
        /// <param name="specificationPar"> Спецификация по условию отбора </param>
        /// <returns> Выборка сущностей </returns>
        public virtual IEnumerable<TSource> Find(ISpecification<TSource> specificationPar)
        {
            // The expression is applied to the IQueryable before AsParallel, so the filter is
            // translated to SQL and only matching rows are loaded. Nothing runs until the caller
            // enumerates the result, and the context must still be alive then.
            if (specificationPar == null) throw new ArgumentNullException("Неинициализированный объект для хранения спецификации");

            // Возвращаем выбранную по спецификации коллекцию сущностей
            return GetQuery().Where(specificationPar.IsSatisfied).AsParallel().AsEnumerable();
        }

        /// <summary>
        /// Метод для выборки сущностей по предикату
        /// </summary>
        /// <param name="predicatePar"> Условие выборки </param>
        /// <returns> Выборка сущностей </returns>
        public virtual IEnumerable<TSource> Find(Expression<Func<TSource, bool>> predicatePar)
        {
            // Filtering happens on the database side for the same reason; the returned sequence is
            // deferred and is re-executed on each enumeration.
            if (predicatePar == null) throw new ArgumentNullException("Неинициализированный объект для хранения условия");

            // Возвращаем выбранную по условию коллекцию сущностей
            return GetQuery().Where(predicatePar).AsParallel().AsEnumerable();
        }

        /// <summary>
        /// Метод для выборки одной сущности по спецификации
        /// </summary>
        /// <param name="specificationPar"> Спецификация по условию отбора </param>
        /// <returns> Выбранная сущность </returns>
        public virtual TSource FindOne(ISpecification<TSource> specificationPar)
        {
            // The compiled delegate runs on the client after the whole set is loaded, so the
            // specification may use members the database provider cannot translate. None found
            // gives null; more than one match throws InvalidOperationException.
            if (specificationPar == null) throw new ArgumentNullException("Неинициализированный объект для хранения спецификации");

            // Возвращаем выбранную по спецификации сущность
            return GetQuery().AsParallel().SingleOrDefault(specificationPar.IsSatisfied.Compile());
        }

        /// <summary>
        /// Метод для выборки одной сущности по предикату
        /// </summary>
        /// <param name="predicatePar"> Условие отбора </param>
        /// <returns> Выбранная сущность </returns>
        public virtual TSource FindOne(Expression<Func<TSource, bool>> predicatePar)
        {
            // Same rule as the specification overload: the filter runs in memory over all rows,
            // returns null on no match and throws on several.
            if (predicatePar == null) throw new ArgumentNullException("Неинициализированный объект для хранения условия");

            // Возвращаем выбранную по условию сущность
            return GetQuery().AsParallel().SingleOrDefault(predicatePar.Compile());
        }

        /// <summary>
        /// Метод для выборки всех сущностей
        /// </summary>
        /// <returns> Коллекция всех сущностей </returns>
        public virtual IEnumerable<TSource> GetAll()
        {
            // Возвращаем коллекцию всех сущностей
            return GetQuery().AsParallel().AsEnumerable();
        }

        /// <summary>
        /// Метод добавления сущности в набор сущностей контекста соединения
        /// </summary>
        /// <param name="entityPar"> Добавляемая сущность </param>
        /// <returns> Добавленная сущность </returns>
        public virtual TSource Add(TSource entityPar)
        {
            // Add marks the entity Added; nothing reaches the database until SaveChanges. The same
            // instance is returned to allow chaining.
            if (entityPar == null) throw new ArgumentNullException("Неинициализированный объект для добавления сущности");

            // Добавляем объект в набор сущностей контекста соединения
            this.EntitySet.Add(entityPar);

            // Возвращаем добавленный объект
            return entityPar;
        }

        /// <summary>
        /// Метод добавления множества сущностей в набор сущностей контекста соединения
        /// </summary>
        /// <param name="entitySetPar"> Множество добавляемых сущностей </param>
        /// <returns> Добавленное множество сущностей </returns>
        public virtual IEnumerable<TSource> AddSet(IEnumerable<TSource> entitySetPar)
        {
            // ToList makes a lazy source run exactly once, so the entities added are the same
            // objects that are returned. Keys of new entities are filled only after SaveChanges.
            if (entitySetPar == null) throw new ArgumentNullException("Неинициализированный объект для добавления сущностей");

            // Создаем обобщенный список сущностей
            var entityList = entitySetPar.ToList();

            // В цикле проходим по всем сущностям множества
            foreach (var entity in entityList.AsParallel())
            {
                // Добавляем сущность в набор сущностей контекста соединения
                this.EntitySet.Add(entity);
            }

            // Возвращаем добавленное множество сущностей
            return entityList;
        }

        /// <summary>
        /// Метод обновления переданной сущности
        /// </summary>
        /// <param name="entityPar"> Обновляемая сущность </param>
        /// <returns> Обновленная сущность </returns>
        public virtual TSource Update(TSource entityPar)
        {
            // Setting Modified attaches a detached entity and marks every scalar property changed,
            // so SaveChanges writes all columns, not just the ones that differ. Throws if another
            // instance with the same key is already tracked.
            if (entityPar == null) throw new ArgumentNullException("Неинициализированный объект для обновления сущности");

            // Указываем контекст соединения, о том что объект изменнен
            this.objectContext.Entry(entityPar).State = EntityState.Modified;

            // Возвращаем обновленную сущность
            return entityPar;
        }

        /// <summary>
        /// Метод обновления переданных сущностей
        /// </summary>
        /// <param name="entitySetPar"> Обновляемые сущности </param>
        /// <returns> Обновленные сущности </returns>
        public virtual IEnumerable<TSource> UpdateSet(IEnumerable<TSource> entitySetPar)
        {
            // The input is enumerated once into a list, and that list is returned so the caller
            // gets the same instances the context now tracks as Modified.
            if (entitySetPar == null) throw new ArgumentNullException("Неинициализированный объект для обновления сущностей");

            // Создаем обобщенный список сущностей
            var entityList = entitySetPar.ToList();

            // В цикле проходим по всем сущностям множества
            foreach (var entity in entityList.AsParallel())
            {
                // Указываем контекст соединения, о том что объект изменнен
                this.objectContext.Entry(entity).State = EntityState.Modified;
            }

            // Возвращаем обновленные сущности
            return entityList;
        }

        /// <summary>
        /// Метод удаления сущности
        /// </summary>
        /// <param name="entityPar"> Удаляемая сущность </param>
        public virtual void Delete(TSource entityPar)
        {
            // The entity is marked Deleted whether or not it was tracked; the row is removed on
            // SaveChanges, which fails if no row has that ID.
            if (entityPar == null) throw new ArgumentNullException("Неинициализированный объект для удаления сущности");

            // Сообщаем контексту соединения о том, что объект нужно удалить
            this.objectContext.Entry(entityPar).State = EntityState.Deleted;
        }

        /// <summary>
        /// Метод удаления множества сущностей
        /// </summary>
        /// <param name="entitiesPar"> Удаляемые объекты </param>
        public virtual void Delete(IEnumerable<TSource> entitiesPar)
        {
            // A detached entity is attached by setting its state, so it needs only a correct ID.
            // The sequence is enumerated once; entities already in the Deleted state stay that
            // way.
            if(entitiesPar == null) throw new ArgumentNullException("Неинициализированный объект для удаления сущностей");

            // Проход по всем удаляемым сущностям в параллельном режиме
            foreach (var entity in entitiesPar.AsParallel())
            {
                // Сообщаем контексту соединения о том, что объект нужно удалить
                this.objectContext.Entry(entity).State = EntityState.Deleted;
            }
        }

        /// <summary>
        /// Метод удаления множества сущностей по спецификации
        /// </summary>
        /// <param name="specificationPar"> Спецификация по условию отбора для удаления сущностей </param>
        public virtual void Delete(ISpecification<TSource> specificationPar)
        {
            // The matches are copied into a list first so that changing entity states does not
            // happen while the database query is still being read. An empty match leaves the
            // context untouched.
            if (specificationPar == null) throw new ArgumentNullException("Неинициализированный объект для хранения спецификации");

            // Формируем выборку сущностей по условию для дальнейшего цикла удаления
            var entitiesToBeDeleted = new List<TSource>(this.GetQuery().Where(specificationPar.IsSatisfied).AsParallel().AsEnumerable());

            // Проход по всем удаляемым сущностям в параллельном режиме
            foreach (var entity in entitiesToBeDeleted.AsParallel())
            {
                // Сообщаем контексту соединения о том, что объект нужно удалить
                this.objectContext.Entry(entity).State = EntityState.Deleted;
            }
        }

        /// <summary>
        /// Метод удаления множества сущностей по предикату
        /// </summary>
        /// <param name="predicatePar"> Условие отбора для удаления сущностей </param>
        public virtual void Delete(Expression<Func<TSource, bool>> predicatePar)
        {
            // ToList fixes the set of rows to delete before any state changes; each entity becomes
            // Deleted and is removed only when SaveChanges runs.
            if (predicatePar == null) throw new ArgumentNullException("Неинициализированный объект для хранения условия");

            // Формируем выборку сущностей по условию для дальнейшего цикла удаления
            var entitiesToBeDeleted = this.GetQuery().Where(predicatePar).AsParallel().AsEnumerable().ToList();

            // Проход по всем удаляемым сущностям в параллельном режиме
            foreach (var entity in entitiesToBeDeleted.AsParallel())
            {
                // Сообщаем контексту соединения о том, что объект нужно удалить
                this.objectContext.Entry(entity).State = EntityState.Deleted;
            }
        }

        /// <summary>
        /// Метод присоединения объекта к контексту
        /// </summary>
        /// <param name="entityPar"> Сущность, которую необходимо присоединить к контексту соединения </param>
        public virtual void Attach(TSource entityPar)
        {
            // Attach puts the entity in the Unchanged state, so later edits are tracked but the
            // current values are not written. A second tracked instance with the same key makes it
            // throw.
            if (entityPar == null) throw new ArgumentNullException("Неинициализированный объект для присоединения сущности");

            // Присоединяем объект к контексту соединения
            this.EntitySet.Attach(entityPar);
        }

        /// <summary>
        /// Метод сохранения состояния контекста соединения с базой данных
        /// </summary>
        public virtual void SaveChanges()
        {
            // Сохраняем состояние контекста
            this.objectContext.SaveChanges();
        }

        /// <summary>
        /// Метод освобождения ресурсов используемых этим объектом
        /// </summary>
        public void Dispose()
        {
            // Освобождаем управляемый и неуправляемый ресурси
            this.Dispose(true);

            // Подавление финализации
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// Метод освобождения ресурсов
        /// </summary>
        /// <param name="disposing"> Признак уничтожения </param>
        protected virtual void Dispose(bool disposing)
        {
            // Есди контекст инициализирован, освобождение его ресурсов
            if (disposing && this.objectContext != null) this.objectContext.Dispose();
        }

        #endregion
    }
}

#region Using
using System;
using System.Linq;
using System.Data.Entity.Core.Objects;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
#endregion
namespace BrineBex.Infrastructure.RepositoryFramework.EntityFrameworkPOCO
{
    /// <summary>
    /// Реализация паттерна "Репозиторий"
    /// </summary>
    /// <typeparam name="TSource">Класс-сущность объектной модели</typeparam>
    /// <typeparam name="TKey">Тип ключа сущности</typeparam>
    public abstract class RepositoryBase<TSource, TKey> : IDisposable, IRepository<TSource, TKey>
        where TSource : class, IRepositoryCompatible<TKey>
    {
        #region Fields (2)

        /// <summary>
        /// Supplied by the caller, but disposed by this repository in Dispose(true), so the
        /// repository owns it from construction on.
        /// </summary>
        private readonly DbContext objectContext;
        private DbSet<TSource> entitySet;

        #endregion Fields

        #region Constructors (2)
        /// <summary>
        /// Создает новый экземляр типа <see cref="RepositoryBase&lt;TSource, TKey&gt;" />.
        /// </summary>
        /// <param name="context">Объект, хранящий контекст подключения к базе данных</param>
        public RepositoryBase(DbContext contextPar
            )
        {
            if (contextPar == null)
            {
                throw new ArgumentNullException("Не инициализирован контекст соединения с базой данных");
            }
            objectContext = contextPar;
            // The set is taken once and kept; it is set to null only on the finalizer path of
            // Dispose.
            this.entitySet = objectContext.Set<TSource>();
        }
        #endregion

        #region DestructorAndDispose (2)
        /// <summary>
        /// Деструктор репозитрия, на случай если пользователь забыл удалить репозиторий
        /// </summary>
        ~RepositoryBase()
        {
            // Called with false from the finalizer, so the context is not disposed from here; only
            // the set reference is cleared.
            this.Dispose(false);
        }
        private Boolean isDisposed;
        #endregion

        #region Prpoperties (2)

        /// <summary>
        /// Возвращает контекст подключения к базе данных
        /// </summary>
        /// <value>Контекст подключения к базе данных</value>
        public DbContext Context
        {
            get
            {
                return (objectContext);
            }
        }

        /// <summary>
        /// Возвращает набор сущностей из базы данных
        /// </summary>
        /// <value>Набор сущностей</value>
        public DbSet<TSource> EntitySet
        {
            get
            {
                return (entitySet);
            }
        }

        #endregion Properties

        #region Methods (19)

        //************************************************************
        /// <summary>
        /// Возвращает объект, хранящий набор сущностей с доступом к запросу без трекинга и для запросов с возможностью трекинга
        /// </summary>
        /// <returns>Набор сущностей с доступом к запросу без трекинга и для запросов с возможностью трекинга</returns>
        public IQueryable<TSource> GetQuery()
        {
            // The set is null only after the finalizer path of Dispose has run.
            if (this.entitySet == null)
            {
                throw new ArgumentNullException("Попытка обращения к неинициализированному набору сущностей");
            }
            return (this.entitySet);
        }

        //************************************************************
        /// <summary>
        /// Возвращает сущность по ключу
        /// </summary>
        /// <param name="key">Значение ключа</param>
        /// <returns>Сущность с заданным ключом, в случае если сущности не существует - NULL</returns>
        public virtual TSource FindByKey(TKey keyPar)
        {
            // AsParallel switches the query to PLINQ, so the key comparison runs in memory over
            // the loaded entities rather than in SQL. SingleOrDefault returns null when nothing
            // matches and throws when more than one entity has this key.
            return (this.GetQuery().AsParallel().SingleOrDefault(x => x.ID.Equals(keyPar)));
        }

        //************************************************************
        /// <summary>
        /// Возвращает перечисленние, хранящее набор сущностей, условие выбора которых задано спецификацией
        /// </summary>
        /// <param name="spec">Спецификация</param>
        /// <returns>Перечисленние, хранящее набор сущностей</returns>
        public virtual IEnumerable<TSource> Find(ISpecification<TSource, TKey> specificationPar)
        {
            if (specificationPar == null)
            {
                throw new ArgumentNullException("Неинициализированный объект для хранения спецификации");
            }
            // Where on the queryable is translated to SQL; the result is lazy, so the query runs
            // only when enumerated and needs the context to be alive then.
            return (this.GetQuery().Where(specificationPar.IsSatisfied).AsParallel().AsEnumerable());
        }

        //************************************************************
        /// <summary>
        /// Возвращает перечисленние, хранящее набор сущностей, условие выбора которого задано предикатом
        /// </summary>
        /// <param name="specification">Предикат</param>
        /// <returns>Перечисленние, хранящее набор сущностей</returns>
        public virtual IEnumerable<TSource> Find(Expression<Func<TSource, Boolean>> predicatePar)
        {
            if (predicatePar == null)
            {
                throw new ArgumentNullException("Неинициализированный объект для хранения условия");
            }
            // As with the specification overload, the predicate is sent to the database and
            // nothing runs until the caller enumerates the result.
            return (this.GetQuery().Where(predicatePar).AsParallel().AsEnumerable());
        }

        //************************************************************
        /// <summary>
        /// Возвращает одну сущность, выбранную по заданной спецификации
        /// </summary>
        /// <param name="spec">Спецификация</param>
        /// <returns>Сущность, выбранная по заданной спецификации</returns>
        public virtual TSource FindOne(ISpecification<TSource, TKey> specificationPar)
        {
            if (specificationPar == null)
            {
                throw new ArgumentNullException("Неинициализированный объект для хранения спецификации");
            }
            // Compile turns the expression into a delegate, so the match is done in memory by
            // PLINQ over the whole set. More than one match throws; no match gives null.
            return this.GetQuery().AsParallel().SingleOrDefault(specificationPar.IsSatisfied.Compile());
        }

        //************************************************************
        /// <summary>
        /// Возвращает одну сущность, выбранную по заданному предикату
        /// </summary>
        /// <param name="condition">Предикат-условие выборки одной сущности</param>
        /// <returns>Сущность, выбранная по заданному предикату</returns>
        public virtual TSource FindOne(Expression<Func<TSource, Boolean>> predicatePar)
        {
            if (predicatePar == null)
            {
                throw new ArgumentNullException("Неинициализированный объект для хранения условия");
            }
            // The compiled predicate is evaluated in memory over every loaded entity, not in SQL;
            // more than one match throws.
            return this.GetQuery().AsParallel().SingleOrDefault(predicatePar.Compile());
        }

        //************************************************************
        /// <summary>
        /// Возвращает перечисленние, хранящее все сущности заданного репозитория
        /// </summary>
        /// <returns>Перечисленние, хранящее все сущности заданного репозитория</returns>
        public virtual IEnumerable<TSource> GetAll()
        {
            // Lazy: the entities are read from the database each time the result is enumerated.
            return (this.GetQuery().AsParallel().AsEnumerable());
        }

        //************************************************************
        /// <summary>
        /// Добавляет новую сущность в заданный репозиторий
        /// </summary>
        /// <param name="entity">Сущность</param>
        /// <returns>Сущность успешно добавленная в репозиторий</returns>
        public virtual TSource Add(TSource entityPar)
        {
            if (entityPar == null)
            {
                throw new ArgumentNullException("Неинициализированный объект для добавления сущности");
            }
            // The entity gets the Added state and reaches the database only on SaveChanges.
            EntitySet.Add(entityPar);
            return (entityPar);
        }

        //************************************************************
        /// <summary>
        /// Добавляет перечисление, хранящее набор сущностей в заданный репозиторий
        /// </summary>
        /// <param name="entitySet">Перечисленние, хранящее набор сущностей</param>
        /// <returns>Перечисленние, хранящее набор сущностей, успешно добавленных в репозиторий</returns>
        public virtual IEnumerable<TSource> AddSet(IEnumerable<TSource> entitySetPar)
        {
            if (entitySetPar == null)
            {
                throw new ArgumentNullException("Неинициализированный объект для добавления сущностей");
            }
            // The input is enumerated exactly once here, so a lazy sequence is not run twice and
            // the returned list holds the same instances that were added.
            List<TSource> listedEntitySet = entitySetPar.ToList();
            // Adding through a parallel query does not keep the input order of the Add calls; only
            // the returned list keeps it.
            foreach (TSource entity in listedEntitySet.AsParallel())
            {
                // An empty input adds nothing and returns an empty list.
                EntitySet.Add(entity);
            }
            return (listedEntitySet);
        }

        //************************************************************
        /// <summary>
        /// Обновляет сущность в репозитории
        /// </summary>
        /// <param name="entity">Сущность</param>
        /// <returns>Сущность успешно обновленная в репозитории</returns>
        public virtual TSource Update(TSource entityPar)
        {
            if (entityPar == null)
            {
                throw new ArgumentNullException("Неинициализированный объект для обновления сущности");
            }
            // Setting Modified attaches a detached entity and marks all its properties as changed,
            // so SaveChanges writes every column, not only the edited ones.
            objectContext.Entry(entityPar).State = EntityState.Modified;
            return (entityPar);
        }

        //************************************************************
        /// <summary>
        /// Обновляет перечисление, хранящее набор сущностей в репозитории
        /// </summary>
        /// <param name="entitySet">Перечисленние, хранящее набор сущностей</param>
        /// <returns>Перечисленние, хранящее набор сущностей, успешно обновленных в репозитории</returns>
        public virtual IEnumerable<TSource> UpdateSet(IEnumerable<TSource> entitySetPar)
        {
            if (entitySetPar == null)
            {
                throw new ArgumentNullException("Неинициализированный объект для обновления сущностей");
            }
            // Materialised once so the returned list holds the same instances whose state was
            // changed.
            List<TSource> listedEntitySet = entitySetPar.ToList();
            foreach (TSource entity in listedEntitySet.AsParallel())
            {
                // Each entity is attached if needed and every property is marked modified.
                objectContext.Entry(entity).State = EntityState.Modified;
            }
            return (listedEntitySet);
        }

        //************************************************************
        /// <summary>
        /// Удаляет сущность из репозитория
        /// </summary>
        /// <param name="entity">Сущность</param>
        public virtual void Delete(TSource entityPar)
        {
            if (entityPar == null)
            {
                throw new ArgumentNullException("Неинициализированный объект для удаления сущности");
            }
            // A detached entity is attached and marked Deleted; the row is removed only on
            // SaveChanges.
            objectContext.Entry(entityPar).State = EntityState.Deleted;
        }

        //************************************************************
        /// <summary>
        /// Удаляет набор сущностей из репозитория
        /// </summary>
        /// <param name="entities">Набор сущностей</param>
        public virtual void Delete(IEnumerable<TSource> entitiesPar)
        {
            if (entitiesPar == null)
            {
                throw new ArgumentNullException("Неинициализированный объект для удаления сущностей");
            }
            // The input is enumerated once; a null element is not checked here.
            foreach (var entity in entitiesPar.AsParallel())
            {
                objectContext.Entry(entity).State = EntityState.Deleted;
            }
        }

        //************************************************************
        /// <summary>
        /// Удаляет сущности, выбранные по спецификации из репозитория
        /// </summary>
        /// <param name="spec">Спецификация</param>
        public virtual void Delete(ISpecification<TSource, TKey> specificationPar)
        {
            if (specificationPar == null)
            {
                throw new ArgumentNullException("Неинициализированный объект для хранения спецификации");
            }
            // The matching entities are loaded into a list first, so their states are changed
            // after the query has finished reading.
            List<TSource> entitiesToBeDeleted = new List<TSource>(this.GetQuery().Where(specificationPar.IsSatisfied).AsParallel().AsEnumerable());

            // The entities are now tracked by the context, so marking them Deleted needs no extra
            // attach.
            foreach (var entity in entitiesToBeDeleted.AsParallel())
            {
                objectContext.Entry(entity).State = EntityState.Deleted;
            }
        }

        //************************************************************
        /// <summary>
        /// Удаляет сущности, выбранные по предикату из репозитория
        /// </summary>
        /// <param name="condition">Предикат</param>
        public virtual void Delete(Expression<Func<TSource, Boolean>> predicatePar)
        {
            if (predicatePar == null)
            {
                throw new ArgumentNullException("Неинициализированный объект для хранения условия");
            }
            // The query is fully read into the list before any entity changes state.
            List<TSource> entitiesToBeDeleted = this.GetQuery().Where(predicatePar).AsParallel().AsEnumerable().ToList();

            foreach (var entity in entitiesToBeDeleted.AsParallel())
            {
                objectContext.Entry(entity).State = EntityState.Deleted;
            }
        }

        //************************************************************
        /// <summary>
        /// Присоединяет сущность к структуре отслеживания контекста подключения к БД
        /// </summary>
        /// <param name="entity">Сущность</param>
        public virtual void Attach(TSource entityPar)
        {
            if (entityPar == null)
            {
                throw new ArgumentNullException("Неинициализированный объект для присоединения сущности");
            }
            // Attach adds the entity as Unchanged; its properties are not written on SaveChanges
            // until changed.
            EntitySet.Attach(entityPar);
        }

        //************************************************************
        /// <summary>
        /// Сохраняет внесенные в контекст подключения к БД изменения
        /// </summary>
        public virtual void SaveChanges()
        {
            // Writes all pending Added, Modified and Deleted states from this context in one call,
            // including changes made outside this repository.
            objectContext.SaveChanges();
        }

        //************************************************************
        /// <summary>
        /// Освобождает ресурсы для указанного репозитория
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // The context is already disposed, so the finalizer need not run.
            GC.SuppressFinalize(this);
        }

        //************************************************************
        /// <summary>
        /// Diposes the specified disposing.
        /// </summary>
        /// <param name="disposing">
        /// if set to <code>true</code> [disposing].
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls with true do nothing once the flag is set.
            if (!this.isDisposed)
            {
                if (disposing)
                {
                    if (this.objectContext != null)
                    {
                        this.objectContext.Dispose();
                    }

                    // The flag is set only on the true path, so the finalizer path can still run
                    // afterwards.
                    this.isDisposed = true;
                    return;
                }

                // Reached only from the finalizer: the context is not touched there, only the set
                // reference is cleared.
                this.entitySet = null;
            }
        }
        //************************************************************
        #endregion Methods
    }
}

#region Using
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq.Expressions;
#endregion
namespace BrineBex.Infrastructure.RepositoryFramework.EntityFrameworkPOCO
{
    //---------------------------------------------------------------
    /// <summary>
    /// интерфейс, задающий шаблон "Репозиторий"
    /// </summary>
    /// <typeparam name="TSource">Тип сущности, для хранения набора которой используется репозиторий</typeparam>
    /// <typeparam name="TKey">Тип ключа сущности</typeparam>
    //---------------------------------------------------------------
    public interface IRepository<TSource, TKey>
        where TSource : IRepositoryCompatible<TKey>
    {
        //---------------------------------------------------------------
        #region Methods (1)
       //---------------------------------------------------------------
        /// <summary>
        /// Возвращает сущность по ключу, в случае если сущности не существует - NULL
        /// </summary>
        /// <param name="key">Значение ключа</param>
        /// <returns>Сущность с заданным ключом</returns>
        TSource FindByKey(TKey key);

        //---------------------------------------------------------------
        /// <summary>
        /// Возвращает перечисленние, хранящее набор сущностей, условие выбора которых задано спецификацией
        /// </summary>
        /// <param name="spec">Спецификация</param>
        /// <returns>Перечисленние, хранящее набор сущностей</returns>
        IEnumerable<TSource> Find(ISpecification<TSource, TKey> spec);

        //---------------------------------------------------------------
        /// <summary>
        /// Возвращает перечисленние, хранящее набор сущностей, условие выбора которого задано предикатом
        /// </summary>
        /// <param name="specification">Предикат</param>
        /// <returns>Перечисленние, хранящее набор сущностей</returns>
        IEnumerable<TSource> Find(Expression<Func<TSource, Boolean>> predicatePar);

        //---------------------------------------------------------------
        /// <summary>
        /// Возвращает одну сущность, выбранную по заданной спецификации
        /// </summary>
        /// <param name="spec">Спецификация</param>
        /// <returns>Сущность, выбранная по заданной спецификации</returns>
        TSource FindOne(ISpecification<TSource, TKey> specificationPar);

        //---------------------------------------------------------------
        /// <summary>
        /// Возвращает одну сущность, выбранную по заданному предикату
        /// </summary>
        /// <param name="condition">Предикат-условие выборки одной сущности</param>
        /// <returns>Сущность, выбранная по заданному предикату</returns>
        TSource FindOne(Expression<Func<TSource, Boolean>> predicatePar);

        //---------------------------------------------------------------
        /// <summary>
        /// Возвращает перечисленние, хранящее все сущности заданного репозитория
        /// </summary>
        /// <returns>Перечисленние, хранящее все сущности заданного репозитория</returns>
        IEnumerable<TSource> GetAll();
        //---------------------------------------------------------------
        /// <summary>
        /// Добавляет новую сущность в заданный репозиторий
        /// </summary>
        /// <param name="entity">Сущность</param>
        /// <returns>Сущность успешно добавленная в репозиторий</returns>
        TSource Add(TSource entityPar);

        //---------------------------------------------------------------
        /// <summary>
        /// Добавляет перечисление, хранящее набор сущностей в заданный репозиторий
        /// </summary>
        /// <param name="entitySet">Перечисленние, хранящее набор сущностей</param>
        /// <returns>Перечисленние, хранящее набор сущностей, успешно добавленных в репозиторий</returns>
        IEnumerable<TSource> AddSet(IEnumerable<TSource> entitySetPar);

        //---------------------------------------------------------------
        /// <summary>
        /// Обновляет сущность в репозитории
        /// </summary>
        /// <param name="entity">Сущность</param>
        /// <returns>Сущность успешно обновленная в репозитории</returns>
        TSource Update(TSource entityPar);

        //---------------------------------------------------------------
        /// <summary>
        /// Обновляет перечисление, хранящее набор сущностей в репозитории
        /// </summary>
        /// <param name="entitySet">Перечисленние, хранящее набор сущностей</param>
        /// <returns>Перечисленние, хранящее набор сущностей, успешно обновленных в репозитории</returns>
        IEnumerable<TSource> UpdateSet(IEnumerable<TSource> entitySetPar);

        //---------------------------------------------------------------
        /// <summary>
        /// Удаляет сущность из репозитория
        /// </summary>
        /// <param name="entity">Сущность</param>
        void Delete(TSource entityPar);

        //---------------------------------------------------------------
        /// <summary>
        /// Удаляет сущности, выбранные по спецификации из репозитория
        /// </summary>
        /// <param name="spec">Спецификация</param>
        void Delete(ISpecification<TSource, TKey> specificationPar);

        //---------------------------------------------------------------
        /// <summary>
        /// Удаляет сущности, выбранные по предикату из репозитория
        /// </summary>
        /// <param name="condition">Предикат</param>
        void Delete(Expression<Func<TSource, Boolean>> predicatePar);

        //---------------------------------------------------------------
        /// <summary>
        /// Присоединяет сущность к структуре отслеживания контекста подключения к БД
        /// </summary>
        /// <param name="entity">Сущность</param>
        void Attach(TSource entity);

        //---------------------------------------------------------------
        /// <summary>
        /// Сохраняет внесенные в контекст подключения к БД изменения
        /// </summary>
        void SaveChanges();

        #endregion Methods
       //---------------------------------------------------------------
    }
}

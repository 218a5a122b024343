using System;
using System.Collections.Generic;

using System.Linq.Expressions;

namespace BrineBex.Infrastructure.RepositoryFramework.EntityFrameworkPOCO
{
    /// <summary> Интерфейс определяющий методы взаимодействия с репозиторием
    ///           для объектов реализующих IRepositoryCompatible
    /// </summary>
    /// <typeparam name="TSource"> Тип сущности </typeparam>
    public interface IRepository<TSource> where TSource : IRepositoryCompatible
    {
        /// <summary>
        /// Метод поиска по первичному ключу
        /// </summary>
        /// <param name="key"> Первичный ключ </param>
        /// <returns> Найденная сущность </returns>
        TSource FindByKey(Int64 key);

        /// <summary>
        /// Метод поиска по спецификации
        /// </summary>
        /// <param name="spec"> Спецификация по условию отбора </param>
        /// <returns> Выборка сущностей </returns>
        IEnumerable<TSource> Find(ISpecification<TSource> spec);

        /// <summary>
        /// Метод поиска по предикату
        /// </summary>
        /// <param name="predicatePar"> Предикат по условию отбора </param>
        /// <returns> Выборка сущностей </returns>
        IEnumerable<TSource> Find(Expression<Func<TSource, bool>> predicatePar);

        /// <summary>
        /// Метод для выборки одной сущности по спецификации
        /// </summary>
        /// <param name="specificationPar"> Спецификация по условию отбора </param>
        /// <returns> Выбранная сущность </returns>
        TSource FindOne(ISpecification<TSource> specificationPar);

        /// <summary>
        /// Метод для выборки одной сущности по предикату
        /// </summary>
        /// <param name="predicatePar"> Условие отбора </param>
        /// <returns> Выбранная сущность </returns>
        TSource FindOne(Expression<Func<TSource, bool>> predicatePar);

        /// <summary>
        /// Метод для выборки всех сущностей
        /// </summary>
        /// <returns> Коллекция всех сущностей </returns>
        IEnumerable<TSource> GetAll();

        /// <summary>
        /// Метод добавления сущности в набор сущностей контекста соединения
        /// </summary>
        /// <param name="entityPar"> Добавляемая сущность </param>
        /// <returns> Добавленная сущность </returns>
        TSource Add(TSource entityPar);

        /// <summary>
        /// Метод добавления множества сущностей в набор сущностей контекста соединения
        /// </summary>
        /// <param name="entitySetPar"> Множество добавляемых сущностей </param>
        /// <returns> Добавленное множество сущностей </returns>
        IEnumerable<TSource> AddSet(IEnumerable<TSource> entitySetPar);

        /// <summary>
        /// Метод обновления переданной сущности
        /// </summary>
        /// <param name="entityPar"> Обновляемая сущность </param>
        /// <returns> Обновленная сущность </returns>
        TSource Update(TSource entityPar);

        /// <summary>
        /// Метод обновления переданных сущностей
        /// </summary>
        /// <param name="entitySetPar"> Обновляемые сущности </param>
        /// <returns> Обновленные сущности </returns>
        IEnumerable<TSource> UpdateSet(IEnumerable<TSource> entitySetPar);

        /// <summary>
        /// Метод удаления сущности
        /// </summary>
        /// <param name="entityPar"> Удаляемая сущность </param>
        void Delete(TSource entityPar);

        /// <summary>
        /// Метод удаления множества сущностей по спецификации
        /// </summary>
        /// <param name="specificationPar"> Спецификация по условию отбора для удаления сущностей </param>
        void Delete(ISpecification<TSource> specificationPar);

        /// <summary>
        /// Метод удаления множества сущностей по предикату
        /// </summary>
        /// <param name="predicatePar"> Условие отбора для удаления сущностей </param>
        void Delete(Expression<Func<TSource, bool>> predicatePar);

        /// <summary>
        /// Метод присоединения объекта к контексту
        /// </summary>
        /// <param name="entity"> Сущность, которую необходимо присоединить к контексту соединения </param>
        void Attach(TSource entity);

        /// <summary>
        /// Метод сохранения состояния контекста соединения с базой данных
        /// </summary>
        void SaveChanges();
    }
}

#region Using Directives
using System;
using System.Linq.Expressions;
#endregion
namespace BrineBex.Infrastructure.RepositoryFramework.EntityFrameworkPOCO
{
    /// <summary>
    /// Интерфейс определения спецификаций для объекта Репозитори
    /// </summary>
    /// <typeparam name="TSource">Объект КоонкретногоРепозитори</typeparam>
    /// <typeparam name="TKey">Ключ КонкретногоРепозитори</typeparam>
    public interface ISpecification<TSource, TKey>
        where TSource : IRepositoryCompatible<TKey>
    {
        //--------------------------
        #region [Properties (1)]
        /// <summary>
        /// Возвращает определение предиката
        /// </summary>
        Expression<Func<TSource, Boolean>> IsSatisfied
        {
            // The expression is used two ways: translated to SQL by Find and Delete, and compiled
            // to a delegate by FindOne, so it must work in both.
            get;
        }
        #endregion Properties
        //--------------------------
    }
}

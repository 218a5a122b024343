using System;
using System.Linq.Expressions;

namespace BrineBex.Infrastructure.RepositoryFramework.EntityFrameworkPOCO
{
    /// <summary> Спецификация по условию отбора </summary>
    /// <typeparam name="TSource"> Тип сущности </typeparam>
    public interface ISpecification<TSource> where TSource : IRepositoryCompatible
    {
        /// <summary> Условие отбора сущностей </summary>
        Expression<Func<TSource, bool>> IsSatisfied { get; }
    }
}

using System;

namespace BrineBex.Infrastructure.RepositoryFramework.EntityFrameworkPOCO
{
    /// <summary> Интерфейс определяющий члены для работы с EntityFramework POCO </summary>
    public interface IRepositoryCompatible
    {
        /// <summary> Уникальный идентификатор сущности </summary>
        Int64 ID { get; set; }
    }
}

namespace BrineBex.Infrastructure.RepositoryFramework.EntityFrameworkPOCO
{
    /// <summary>
    /// Интерфейс, задающий свойства для классов-сущностей,
    /// работающих совместно с объектом Репозиторий.
    /// </summary>
    /// <typeparam name="T">Тип поля - ключа, задающего сущность в базе данных</typeparam>
    public interface IRepositoryCompatible<T>
    {
        //----------------------------------------------------
        #region Properties (1)
        /// <summary>
        /// Возвращает/устанавливает значение ключа сущности
        /// </summary>
        T ID { get; set; }
        #endregion
        //----------------------------------------------------
    }
}

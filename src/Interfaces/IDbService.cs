using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Web.Models;

namespace Belbeno.Oik.Web.Interfaces
{
    /// <summary>
    /// Интерфейс службы обёртки базы данных. Проверяет права для событий и тревог
    /// </summary>
    public interface IDbService
    {
        Task<DbValidationResult> Validate(DbValidationAction action);
        /// <summary>
        /// Overload that reuses a caller-supplied connection instead of opening its own.
        /// </summary>
        Task<DbValidationResult> Validate(DbValidationAction action, ICommonOikSqlConnection sql);
    }
}

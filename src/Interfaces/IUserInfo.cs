using Belbeno.Oik.Web.Models;
using Belbeno.Oik.Web.Shared.Models;

namespace Belbeno.Oik.Web.Interfaces
{
    /// <summary>
    /// Интерфейс класса-обёртки пользователя, созданного на основе объекта <see cref="Belbeno.Oik.Tm.Interfaces.TmUserInfo"/>
    /// </summary>
    public interface IUserInfo
    {
        /// <summary>
        /// Id пользователя
        /// </summary>
        int Id { get; }

        /// <summary>
        /// Id группы пользователя
        /// </summary>
        int GroupId { get; }

        /// <summary>
        /// Отображаемое имя пользователя
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Категория пользователя (E, A, Операторы)
        /// </summary>
        string Category { get; }

        /// <summary>
        /// Права доступа пользователя
        /// </summary>
        UserPermissions Permissions { get; }

        /// <summary>
        /// Является ли пользователь анонимным
        /// </summary>
        bool IsAnonymous { get; }

        /// <summary>
        /// Проверяет, есть ли у пользователя запрошенные права
        /// </summary>
        /// <param name="permission">Запрошенное право или набор прав доступа</param>
        bool Can(UserPermissions permission, SecurityConfig securityConfig);

        /// <summary>
        /// Проверяет права пользователя на доступ к документу с указанными атрибутами безопасности
        /// </summary>
        /// <param name="docUserId">Пользователь-владелец документа</param>
        /// <param name="docGroupId">Группа пользователю владелец документа</param>
        bool CanReadDocument(int? docUserId, int? docGroupId, SecurityConfig securityConfig);
    }
}

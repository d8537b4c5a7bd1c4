using Belbeno.Oik.Web.Models;
using System.Net;

namespace Belbeno.Oik.Web.Interfaces
{
    /// <summary>
    /// Интерфейс класса, описывающего соединение с сервером OIK текущего пользователя.
    /// Его <see cref="Id"/> хранится в утверждении connId удостоверения пользователя (<see cref="System.Security.Claims.ClaimsIdentity"/>) в токене
    /// </summary>
    public interface IUserConnection
    {
        /// <summary>
        /// Проверяет, что соединение не просрочено 
        /// и с тех пор с клиента не приходило никаких сообщений
        /// </summary>
        bool IsValid { get; }

        /// <summary>
        /// Уникальный идентификатор соединения
        /// </summary>
        Guid Id { get; }

        /// <summary>
        /// Client address the connection was opened from.
        /// </summary>
        IPAddress IpAddress { get; }

        /// <summary>
        /// Time the client last accessed this connection; compared against timeouts when judging
        /// validity.
        /// </summary>
        DateTime LastAccessTime { get; }

        /// <summary>
        /// Информация о пользователе
        /// </summary>
        IUserInfo UserInfo { get; }

        /// <summary>
        /// Объект инфраструктуры пользователя
        /// </summary>
        IUserInfrastructure UserInfrastructure { get; }

        /// <summary>
        /// Добавляет или обновляет информацию о телеметрии, запрошенной пользователем
        /// </summary>
        /// <param name="name">имя телеметрии</param>
        /// <param name="type">тип телеметрии</param>
        void AddOrUpdateTelemetrySet(string name, int type);

        /// <summary>
        /// Удаляет телеметрию, запрошенную пользователем
        /// </summary>
        void DeleteTelemetrySet(string name);

        /// <summary>
        /// Проверяет наличие телеметрии, запрошенной пользователем
        /// </summary>
        bool HasTelemetrySet(string name);

        /// <summary>
        /// Returns name and type pairs for telemetry sets older than the timeout, matching the
        /// arguments of AddOrUpdateTelemetrySet.
        /// </summary>
        List<(string Name, int Type)> CheckForExpiredTelemetrySets(TimeSpan timeout);
    }
}

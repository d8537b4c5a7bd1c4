using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Web.Interfaces;

/// <summary>
/// Инфраструктура пользователя: соединения с сервером ТМ и базой данных
/// </summary>
public interface IUserInfrastructure : ICommonInfrastructure
{
}

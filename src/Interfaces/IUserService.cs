using Belbeno.Oik.Web.Models;

namespace Belbeno.Oik.Web.Interfaces
{
    /// <summary>
    /// Интерфейс аутентификации пользователей
    /// </summary>
    public interface IUserService
    {
        /// <summary>
        /// Производит аутентификацию пользователя по паре логин пароль на основании 
        /// базы данных компонента отображения телеметрии
        /// </summary>
        LoginResult Login(string username, string password);

        /// <summary>
        /// Returns the connection of the user making the current request.
        /// </summary>
        IUserConnection GetCurrentUserConnection();
    }
}

/*
 * Declares enums for the web layer: database action flags combined by bitwise OR, validation
 * outcomes and short-backed item content kinds.
 */
namespace Belbeno.Oik.Web.Models
{
    public enum AppCompany
    {
        DorteLio,
        GaltaTra
    }

    /// <summary>
    /// Действия с базой данных, которые может выполнять OIK
    /// </summary>
    [Flags]
    public enum DbValidationAction
    {
        Select = 1 << 0,
        Insert = 1 << 1,
        Update = 1 << 2,
        Delete = 1 << 3,
        /// <summary>
        /// Insert (2) OR Update (4) gives 6.
        /// </summary>
        InsertOrUpdate = Insert | Update,

        // Комбинации
        Read = Select,
        /// <summary>
        /// 2 | 4 | 8 gives 14, so Write does not include Select (1).
        /// </summary>
        Write = Insert | Update | Delete,
    }

    public enum DbValidationResult
    {
        Ok, 
        ReadOnly,
        NoConnection
    }

    public enum ItemContent : short
    {
        IsOther = 0,
        IsBarsTemplate = 2,
        IsCurrentEventsFilterTemplate = 3,
        IsArchiveEventsFilterTemplate = 4
    }
}

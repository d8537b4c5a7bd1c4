/*
 * Main and backup server connection settings, user credentials and a retry interval; unset values
 * keep the defaults shown, with retries defaulting to 60 seconds.
 */
namespace Belbeno.Oik.Web.Models;

public class OikConfig
{
    public string Host { get; init; } = ".";

    public string Tm { get; init; } = "TMS";

    public string Rb { get; init; } = "RBS";

    public string BackupHost { get; init; } = "";

    public string BackupTm { get; init; } = "TMS";

    public string BackupRb { get; init; } = "RBS";

    public string User { get; init; } = "";

    public string Password { get; init; } = "";

    public int RetrySeconds { get; init; } = 60;
}

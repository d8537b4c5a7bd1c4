/*
 * Init-only security switches for anonymous access, commands, telecontrol and skipping the login
 * IP check, plus AutoUsername and AutoPassword strings.
 */
namespace Belbeno.Oik.Web.Models;

public class SecurityConfig
{
    public bool AllowAnonymous { get; init; }

    public bool AllowCommands { get; init; }

    public bool AllowTelecontrol { get; init; }

    public bool IgnoreLoginIpAddr { get; init; }

    public string AutoUsername { get; init; }

    public string AutoPassword { get; init; }

}

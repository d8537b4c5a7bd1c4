/*
 * Names four ordered application stages, from Dev first to Release last.
 */
namespace Belbeno.Oik.Web.Models;

public enum AppStage
{
    Dev,
    Alpha,
    Beta,
    Release
}

// Plain stand-in of the report service: the file cache storage; the stand-in keeps nothing in it.
namespace Telerik.Reporting.Cache.File;

public sealed class FileStorage
{
}

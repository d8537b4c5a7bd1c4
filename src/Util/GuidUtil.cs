namespace Belbeno.Oik.Web.Util;

public static class GuidUtil
{
    /// <summary>
    /// Parses a comma-separated list; on the first bad entry the list is empty and invalid holds it.
    /// </summary>
    public static bool TryParseGuidList(string text, out List<Guid> ids, out string? invalid)
    {
        ids = [];
        invalid = null;
        foreach (var s in text.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            if (!Guid.TryParse(s, out var id))
            {
                ids.Clear();
                invalid = s;
                return false;
            }
            ids.Add(id);
        }
        return true;
    }

    /// <summary>
    /// Equipment id of a scheme element: scheme number in the first four bytes, element number in the next four.
    /// </summary>
    public static Guid EncodeCimEquipment(int tobScheme, int tobObject)
    {
        var bytes = new byte[16];
        BitConverter.TryWriteBytes(bytes.AsSpan(0, 4), tobScheme);
        BitConverter.TryWriteBytes(bytes.AsSpan(4, 4), tobObject);
        return new Guid(bytes);
    }
}

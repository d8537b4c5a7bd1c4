/*
 * Defines the TmTree records: channels, Rtus keyed by channel and Rtu id, and empty subclasses
 * that reuse the Tm tag records under this namespace.
 */
namespace Belbeno.Oik.Web.Shared.EndpointModels.TmTree;

// The same tags as the Tm endpoints answer.

public class TmStatusDto : Tm.TmStatusDto;

public class TmAnalogDto : Tm.TmAnalogDto;

public class TmAccumDto : Tm.TmAccumDto;

public class TmChannelDto
{
    public int ChannelId { get; set; }

    public string Name { get; set; } = string.Empty;
}

public class TmRtuDto
{
    public int ChannelId { get; set; }

    public int RtuId { get; set; }

    public string Name { get; set; } = string.Empty;
}

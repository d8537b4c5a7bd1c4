// Replacement of the outside TM client library: data API, manual values and normal states.
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Tm.Api;

public partial class OikDataApi
{
    public Task SwitchStatusManually(TmStatus status, bool alsoBlockManually) => throw new NotImplementedException();

    public Task SetStatusBackdateManually(TmStatus status, int value, DateTime time) => throw new NotImplementedException();

    public Task SetAnalogManually(TmAnalog analog, float value, bool alsoBlockManually) => throw new NotImplementedException();

    public Task SetAnalogBackdateManually(TmAnalog analog, float value, DateTime time) => throw new NotImplementedException();

    public Task SetAnalog(int ch, int rtu, int point, float value, PreferApi prefer = PreferApi.Default) =>
        throw new NotImplementedException();

    public Task SetStatus(int ch, int rtu, int point, int value) => throw new NotImplementedException();

    public Task SetStatusNormalOn(TmStatus status, PreferApi prefer = PreferApi.Default) => throw new NotImplementedException();

    public Task SetStatusNormalOff(TmStatus status, PreferApi prefer = PreferApi.Default) => throw new NotImplementedException();

    public Task ClearStatusNormal(TmStatus status, PreferApi prefer = PreferApi.Default) => throw new NotImplementedException();

    public Task<int> GetStatusNormal(TmStatus status, PreferApi prefer = PreferApi.Default) => throw new NotImplementedException();
}

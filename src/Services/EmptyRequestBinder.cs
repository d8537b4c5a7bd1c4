using FastEndpoints;

namespace Belbeno.Oik.Web.Services;

/// <summary>
/// FastEndpoints binds only requests that have properties; a request with none is made as it is.
/// </summary>
public class EmptyRequestBinder<TRequest> : IRequestBinder<TRequest> where TRequest : new()
{
    public ValueTask<TRequest> BindAsync(BinderContext ctx, CancellationToken ct) => ValueTask.FromResult(new TRequest());
}

using Belbeno.Oik.Web.Interfaces;
using FastEndpoints;
using Microsoft.AspNetCore.Authorization;

namespace Belbeno.Oik.Web.Services;

/// <summary>
/// A token is good only while its connection lives: an unknown or dropped connection, or one used
/// from another address, answers 401 on every endpoint that is not anonymous.
/// </summary>
public class UserConnectionPreProcessor : IGlobalPreProcessor
{
    public async Task PreProcessAsync(IPreProcessorContext ctx, CancellationToken ct)
    {
        if (ctx.HttpContext.GetEndpoint()?.Metadata.GetMetadata<IAllowAnonymous>() != null)
            return;
        if (!ctx.HttpContext.RequestServices.GetRequiredService<IUserConnection>().IsValid)
            await ctx.HttpContext.Response.SendUnauthorizedAsync(ct);
    }
}

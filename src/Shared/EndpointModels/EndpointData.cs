/*
 * Describes each endpoint as a data class whose constructor sets the verb, route, caching and
 * permission through protected init-only properties. The generic subclasses record the request and
 * response types only in their constraints. Request types need a parameterless constructor. The
 * bytes variant adds a content type, which defaults to application/octet-stream.
 */
namespace Belbeno.Oik.Web.Shared.EndpointModels;

/// <summary>How an endpoint is exposed: verb(s), route, caching and the permission it needs (0 = none).</summary>
public abstract class EndpointDataBase
{
    public HttpMethod HttpMethod { get; protected init; } = HttpMethod.Get;

    public HttpMethod? AlternativeHttpMethod { get; protected init; }

    public string Route { get; protected init; } = string.Empty;

    public int CacheDuration { get; protected init; }

    /// <summary>
    /// Endpoints with a permission store the ulong value of a UserPermissions member here.
    /// </summary>
    public ulong RequiredPermission { get; protected init; }
}

public abstract class EndpointWithoutRequestData<TResponse> : EndpointDataBase
    where TResponse : EndpointResponse;

public abstract class EndpointWithoutResponseData<TRequest> : EndpointDataBase
    where TRequest : EndpointRequest, new();

public abstract class EndpointWithBytesResponseData<TRequest> : EndpointDataBase
    where TRequest : EndpointRequest, new()
{
    public string ContentType { get; protected init; } = "application/octet-stream";
}

public abstract class EndpointData<TRequest, TResponse> : EndpointDataBase
    where TRequest : EndpointRequest, new()
    where TResponse : EndpointResponse;

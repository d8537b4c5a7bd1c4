namespace Belbeno.Oik.Web.Shared.EndpointModels;

public abstract class EndpointRequest;

/// <summary>Requests of this kind are served without sign-in.</summary>
public abstract class AnonymousEndpointRequest : EndpointRequest;

public class EmptyEndpointRequest : EndpointRequest;

public abstract class EndpointResponse;

/*
 * Base classes that turn a per-endpoint data object into FastEndpoints configuration, with one
 * variant each for endpoints with no request, with no typed response, with raw byte responses, and
 * with typed request and response. A derived endpoint calls the matching Configure overload from
 * its own Configure override. Each overload applies the HTTP verbs, then the route, then response
 * caching, then authorization. The numeric RequiredPermission becomes the policy name. The
 * byte-response and request/response variants instead allow anonymous access when the request type
 * derives from AnonymousEndpointRequest. The byte-response variant also records a content type for
 * each concrete endpoint type, which its handlers read later.
 */
using FastEndpoints;
using Belbeno.Oik.Web.Shared.EndpointModels;
using Microsoft.AspNetCore.Mvc;

namespace Belbeno.Oik.Web.Endpoints
{
    public class OikEndpointWithoutRequest<TResponse> : EndpointWithoutRequest<TResponse>
        where TResponse : EndpointResponse
    {
        protected void Configure(EndpointWithoutRequestData<TResponse> data)
        {
            // A second verb is registered only when an alternative method is given, so one
            // endpoint can answer two methods on the same route.
            if (data.AlternativeHttpMethod == null)
                Verbs(data.HttpMethod.Method);
            else
                Verbs(data.HttpMethod.Method, data.AlternativeHttpMethod.Method);

            Routes(data.Route);

            // A positive duration caches the response for that many seconds. Zero or a negative
            // value marks the response no-store with no cache location, so clients and proxies do
            // not keep it.
            if (data.CacheDuration > 0)
                ResponseCache(data.CacheDuration);
            else
                ResponseCache(0, ResponseCacheLocation.None, true);

            // The permission number itself becomes the policy name, so permission 12 requires
            // policy "12". Zero or less adds no policy.
            if (data.RequiredPermission > 0)
                Policies(data.RequiredPermission.ToString());
        }
    }

    public class OikEndpointWithoutResponse<TRequest> : Endpoint<TRequest, byte[]>
        where TRequest : EndpointRequest, new()
    {
        protected void Configure(EndpointWithoutResponseData<TRequest> data)
        {
            if (data.AlternativeHttpMethod == null)
                Verbs(data.HttpMethod.Method);
            else
                Verbs(data.HttpMethod.Method, data.AlternativeHttpMethod.Method);

            Routes(data.Route);

            if (data.CacheDuration > 0)
                ResponseCache(data.CacheDuration);
            else
                ResponseCache(0, ResponseCacheLocation.None, true);

            if (data.RequiredPermission > 0)
                Policies(data.RequiredPermission.ToString());
        }
    }

    public class OikEndpointWithBytesResponse<TRequest> : Endpoint<TRequest, byte[]>
        where TRequest : EndpointRequest, new()
    {
        public OikEndpointWithBytesResponse()
        {
        }

        // FastEndpoints runs Configure on an instance of its own at start-up and serves each request
        // with a new instance, so the content type is kept per endpoint type, not in the instance.
        private static readonly System.Collections.Concurrent.ConcurrentDictionary<Type, string> ContentTypes = new();

        /// <summary>
        /// This returns an empty string until Configure has run for this concrete endpoint type.
        /// </summary>
        protected string ResponseType => ContentTypes.GetValueOrDefault(GetType(), string.Empty);

        protected void Configure(EndpointWithBytesResponseData<TRequest> data)
        {
            if (data.AlternativeHttpMethod == null)
                Verbs(data.HttpMethod.Method);
            else
                Verbs(data.HttpMethod.Method, data.AlternativeHttpMethod.Method);

            Routes(data.Route);

            if (data.CacheDuration > 0)
                ResponseCache(data.CacheDuration);
            else
                ResponseCache(0, ResponseCacheLocation.None, true);

            // IsSubclassOf is false for AnonymousEndpointRequest itself, so only derived request
            // types open the endpoint, and those skip the permission policy.
            if (typeof(TRequest).IsSubclassOf(typeof(AnonymousEndpointRequest)))
                AllowAnonymous();
            else if (data.RequiredPermission > 0)
                Policies(data.RequiredPermission.ToString());

            ContentTypes[GetType()] = data.ContentType;
        }
    }

    public class OikEndpoint<TRequest, TResponse> : Endpoint<TRequest, TResponse>
        where TRequest : EndpointRequest, new()
        where TResponse : EndpointResponse
    {
        protected void Configure(EndpointData<TRequest, TResponse> data)
        {
            if (data.AlternativeHttpMethod == null)
                Verbs(data.HttpMethod.Method);
            else
                Verbs(data.HttpMethod.Method, data.AlternativeHttpMethod.Method);

            Routes(data.Route);

            if (data.CacheDuration > 0)
                ResponseCache(data.CacheDuration);
            else
                ResponseCache(0, ResponseCacheLocation.None, true);

            if (typeof(TRequest).IsSubclassOf(typeof(AnonymousEndpointRequest)))
            {
                AllowAnonymous();
                // Returning here keeps an anonymous endpoint from also getting a permission
                // policy.
                return;
            }

            if (data.RequiredPermission > 0)
                Policies(data.RequiredPermission.ToString());
        }
    }
}

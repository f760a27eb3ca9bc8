/*
 * Validates incoming requests and picks the handler factory for each one from a fixed table keyed
 * by the third path segment. ResolveHandler checks, in order, URL presence, a secure connection
 * when the configuration directory equals a set value, locality, segment count, service name and
 * route key. ApplyCorsHeaders then echoes an accepted origin, and ApplyRequestOptions checks the
 * method, loads query parameters, sets a route from the fourth segment and requires a body for
 * cacheable factories. Each key maps to one shared factory instance, so anything SetRoute or
 * LoadParameters changes on it is shared by every request to that key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Web;
using AnonymousProviders;
using CachedProviders;
using Factories;
using LocalProviders;
using log4net;
using PlainProviders;
using ProxyProviders;
using QueryRoutes;
using QueryStrings;
using ReadOnlyProviders;
using ResponseProviders;
using HttpResponseAdapters;
using Settings;
using HttpRequestAdapters;
using Routing;
using SecureProviders;
using StandardProviders;
using Strings = StringTable.StringTable;

namespace RequestRouting
{
    public static class RequestRouter
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(RequestRouter));

        /// <summary>
        /// Built once per process; the Dictionary's default comparer makes key lookup ordinal and
        /// case-sensitive.
        /// </summary>
        private static readonly IDictionary<string, FactoryBase> RouteFactories = new Dictionary<string, FactoryBase>
        {
            { Strings.Get(2736), new PrimaryFactory() },
            { Strings.Get(2748), new SimpleFactory() },
            { Strings.Get(2770), new PublicFactory() },
            { Strings.Get(2794), new LegacyFactory() },
            { Strings.Get(2810), new ServiceFactory() },
            { Strings.Get(2826), new ClientFactory() },
            { Strings.Get(2844), new CachedFactory() },
            { Strings.Get(2856), new QueryFactory() },
            { Strings.Get(2874), new ProxyFactory() },
            { Strings.Get(2890), new ResponseFactory() },
            { Strings.Get(2910), new EmptyFactory() }
        };

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static FactoryBase ResolveHandler(IHttpRequest request)
        {
            if (request.GetUrl() == null)
            {
                throw new MissingUrlException();
            }

            // The directory name is lower-cased before the comparison, so only that one
            // configuration forces a secure connection.
            if (AppSettings2.GetConfigurationDirectory().ToLower().Equals(Strings.Get(1344))
                && !request.IsSecureConnection())
            {
                throw new NonLocalRequestException();
            }

            if (!request.IsLocal())
            {
                throw new InvalidRequestException();
            }

            string[] segments = GetSegments(request);
            if (segments.Length < 3)
            {
                throw new MalformedPathException();
            }

            // A case-sensitive comparison against the configured service name.
            if (segments[1] != AppSettings2.GetServiceName())
            {
                throw new UnsupportedVersionException(segments[1]);
            }

            if (!RouteFactories.TryGetValue(segments[2], out FactoryBase factory))
            {
                throw new UnknownEndpointException(segments[2]);
            }

            return factory;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static FactoryBase ApplyRequestOptions(this FactoryBase factory, IHttpRequest request)
        {
            // Recomputed from the URL, because ResolveHandler does not pass its segments on.
            string[] segments = GetSegments(request);

            if (!factory.Matches(request.GetHttpMethod()))
            {
                throw new MethodNotAllowedException(request.GetHttpMethod());
            }

            (factory as QueryFactoryBase)?.LoadParameters(request.GetUrl().Query);

            // Secure factories need a fourth segment naming the route, such as a reader. Without
            // it the request is rejected.
            if (factory.GetIsSecure())
            {
                if (segments.Length < 4)
                {
                    throw new MalformedPathException();
                }

                // Decoded so that escaped names work; for example "Reader%201" becomes "Reader 1".
                factory.SetRoute(HttpUtility.UrlDecode(segments[3]));
            }

            // A cacheable factory reads a body later in HttpServer, so a request without one is
            // refused here.
            if (factory.GetIsCacheable()
                && !request.HasEntityBody())
            {
                throw new AuthenticationRequiredException();
            }

            return factory;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string[] GetSegments(this IHttpRequest request)
        {
            return request.GetUrl().Segments.Select(x => x.TrimEnd('/')).ToArray();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ApplyCorsHeaders(IHttpRequest request, IHttpResponse response, FactoryBase factory)
        {
            // Disabled factories skip CORS entirely: they get no header and are not rejected.
            if (!factory.GetIsEnabled())
            {
                return;
            }            

            string header = request.GetHeaders()[Strings.Get(2518)];

            // When the origin header is missing or empty, the origin is taken from the referer
            // instead.
            string origin = string.IsNullOrEmpty(header) ? GetRefererOrigin(request) : header;

            if (( origin != null ) && (IsKnownOrigin(origin) || 
                            AppSettings2.IsAllowedDomain(origin) ))
            {
                // The accepted origin is echoed back exactly as received. Anything not accepted
                // throws, and HttpServer turns that into 403.
                response.AddResponseHeader(Strings.Get(2534), origin);
            }
            else
            {
                throw new DisallowedOriginException(origin);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetRefererOrigin(IHttpRequest request)
        {
            string origin = string.Empty;
            try
            {
                origin = new Uri(request.GetHeaders()[Strings.Get(2592)]).GetLeftPart(UriPartial.Authority);
            }
            catch (Exception ex) when (ex is ArgumentNullException || ex is UriFormatException)
            {
                Log.Debug(Strings.Get(2610), ex);
            }

            return origin;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool IsKnownOrigin(string origin)
        {
            // A plain prefix and suffix text test on the origin string; the URL is not parsed.
            return origin.StartsWith(Strings.Get(2676)) && origin.EndsWith(Strings.Get(2710));
        }
    }
}

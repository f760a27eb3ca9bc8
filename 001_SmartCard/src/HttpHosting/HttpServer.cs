/*
 * Runs a blocking HTTP loop that serves one request at a time and hands each one to a handler
 * factory chosen by RequestRouter. Run first takes a port from a local endpoint on server
 * editions, then starts an HttpListener on the built URI. For each request it resolves the
 * factory, applies CORS headers, and either answers with 204 or applies route options, creates the
 * handler and writes the response. The known exception types map to 403 or 400 and anything else
 * maps to 500. The finally block closes the output stream on every path, including each continue.
 */
using System;
using System.Net;
using System.Runtime.CompilerServices;
using System.ServiceProcess;
using System.Text;
using AppInfo;
using HttpRequestAdapters;
using HttpResponseAdapters;
using JsonSerialization;
using log4net;
using Networking;
using RequestRouting;
using UriBuilding;
using Versioning;
using Strings = StringTable.StringTable;

namespace HttpHosting
{
    internal class HttpServer
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(HttpServer));
        private readonly CustomUriBuilder uriBuilder;
        private HttpListener listener;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public HttpServer(CustomUriBuilder builder)
        {
            uriBuilder = builder;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Run()
        {
            if (AppDetails.NativeMethods.IsRunningOnServer())
            {
                // GetPortInfo posts to the address uriBuilder holds before this assignment, so the
                // builder must already point at a reachable endpoint.
                uriBuilder.Port = GetPortInfo().Port;
            }

            Log.Info(string.Format(Strings.Get(2928), ServicePointManager.SecurityProtocol));
            Log.Info(string.Format(Strings.Get(2992), uriBuilder));

            // Kept in a field so that Stop can reach the same listener.
            this.listener = new HttpListener();
            this.listener.Prefixes.Add(uriBuilder.ToString());
            this.listener.Start();

            while (true)
            {
                // Blocks until a request arrives. The call sits outside the try, so a listener
                // failure, such as the one Stop causes, leaves Run instead of being caught as a
                // request error.
                var context = this.listener.GetContext();
                // Wrapped before the try so that the catch blocks and finally can set the status
                // and close this response.
                var response = new HttpResponseWrapper(context.Response);

                try
                {
                    var request = new HttpRequestWrapper(context.Request);

                    Log.Info(string.Format(Strings.Get(3044), request.GetUrl()));

                    var factory = RequestRouter.ResolveHandler(request);

                    // CORS runs before the method check, so a rejected origin gets 403 even on the
                    // 204 path.
                    RequestRouter.ApplyCorsHeaders(request, response, factory);

                    if (request.GetHttpMethod().Equals(Strings.Get(3092), StringComparison.InvariantCultureIgnoreCase))
                    {
                        response.AddResponseHeader(Strings.Get(3110), factory.GetName());
                        response.AddResponseHeader(Strings.Get(3170), Strings.Get(1050));
                        response.SetStatusCode(204);

                        // Skips handler creation; finally still closes the stream, which sends the
                        // 204.
                        continue;
                    }
                    
                    RequestRouter.ApplyRequestOptions(factory, request);
                    
                    var handler = factory.CreateHandler();

                    // For cacheable factories, ApplyRequestOptions has already required an entity
                    // body, so ReadRequest always has a body to read.
                    if( factory.GetIsCacheable())
                    {
                        handler.ReadRequest(request);
                    }

                    handler.WriteResponse(response);
                }
                catch (DisallowedOriginException ex)
                {
                    Log.Error(ex);

                    response.SetStatusCode(403);

                    continue;
                }
                catch (BadRequestException ex)
                {
                    Log.Error(ex);

                    response.SetStatusCode(400);

                    continue;
                }
                catch (InvalidInputException ex)
                {
                    Log.Error(ex);

                    response.SetStatusCode(400);

                    continue;
                }
                catch (Exception ex)
                {
                    Log.Error(ex);

                    response.SetStatusCode(500);

                    continue;
                }
                finally
                {
                    try
                    {
                        // Closing the stream is what sends the response. Failures here are
                        // swallowed so that one broken client connection cannot end the loop.
                        response.OutputStream().Close();
                    }
                    catch
                    {
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Stop()
        {
            // Safe to call before Run or twice; Stop only runs while the listener is listening.
            if (this.listener != null && this.listener.IsListening)
            {
                this.listener.Stop();
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool IsServiceRunning()
        {
            // Any failure, such as the named service not being installed, counts as not running.
            try
            {
                ServiceController serviceController = new ServiceController(Strings.Get(3246));
                return serviceController.Status == ServiceControllerStatus.Running;
            }
            catch (Exception)
            {
                return false;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private PortInfo GetPortInfo()
        {
            string body = JsonSerializer.ToJson(new VersionInfo
            {
                Version = AppDetails.GetVersion()
            });
            var client = new WebClient();
            client.Headers.Add(Strings.Get(3274), Strings.Get(3302));
            client.Headers.Add(Strings.Get(3368), Strings.Get(3302));

            // Posts the JSON version body to the builder's address plus a fixed suffix, decodes
            // the reply as UTF-8 and parses it as PortInfo. WebClient exceptions propagate out of
            // Run.
            return JsonSerializer.FromJson<PortInfo>(Encoding.UTF8.GetString(client.UploadData(uriBuilder?.ToString() + Strings.Get(3404), Strings.Get(3424), Encoding.UTF8.GetBytes(body))));
        }
    }
}

/*
 * Serves a local API from a blocking HttpListener loop on one fixed prefix. ValidateRequest turns
 * each request into an action, and the caller's source port is mapped to a process id and a smart
 * card serial number. "Activate" verifies the calling process's executable, then reuses or creates
 * a tracked session whose port comes from HttpApiBinding.Register, and returns that port. "Sign"
 * looks up the existing session and returns its Tag and Id. OPTIONS on sign answers a preflight.
 * Failures become 400 or 500 responses, and the loop keeps going until Stop clears _isRunning.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using AppSettings;
using ApiContracts;
using HttpApiRegistration;
using JsonSerialization;
using log4net;
using Registry;
using StringLookup;
using TrackedProcesses;
using Verification;

namespace LocalApi
{
	public class ApiServer
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof(ApiServer));

		private readonly IHttpApiBinding _httpApiBinding;
		private readonly ProcessStore _processStore;
		/// <summary>
		/// Checked only between requests. Because GetContext blocks, a Stop call takes effect only
		/// after the next request has been handled.
		/// </summary>
		private bool _isRunning;

		public ApiServer()
		{
			_httpApiBinding = new HttpApiBinding(AppConfig.GetPortStart(), AppConfig.GetPortRangeLength());
			// The store and the server share one binding instance.
			_processStore = new ProcessStore(_httpApiBinding);
		}

		public void Run()
		{
			_isRunning = true;
			Logger.Info($"Current ServicePointManager.SecurityProtocol: {ServicePointManager.SecurityProtocol}");

			HttpListenerResponse response = null;
			HttpListener listener = new HttpListener();

			string prefix = $"{AppConfig.GetServerScheme()}://{AppConfig.GetServerHost()}:{AppConfig.GetServerPort()}/{AppConfig.GetServerPath()}/";
			listener.Prefixes.Add(prefix);
			try
			{
				Logger.Debug($"Starting listener with prefix: {prefix}" + ResourceStrings.GetString2(542));
				// If Start fails, for example because the prefix is not allowed, the outer catch
				// logs the error and the finally still stops the listener.
				listener.Start();
				while (_isRunning)
				{
					try
					{
						HttpListenerContext context = listener.GetContext();
						HttpListenerRequest request = context.Request;
						Logger.Debug($"Received request to {request.Url}");
						response = context.Response;

						string action = ValidateRequest(request);
						if (action == HttpRequestConstants.Ping)
						{
							// The preflight reply gets 204 with Allow and CORS headers and no
							// body.
							response.AddHeader(HttpRequestConstants.Allow, HttpRequestConstants.Post);
							response.AddHeader(HttpRequestConstants.AccessControlAllowOrigin, HttpRequestConstants.Asterisk);
							response.StatusCode = (int)HttpStatusCode.NoContent;
						}
						else
						{
							// the client's port number is used to identify the client process
							int processId = ProcessPortResolver.PortProcessLookup.GetProcessIdForPort(request.RemoteEndPoint.Port);
							string clientSmartCardSerialNumber = ProcessPortResolver.PortProcessLookup.GetSmartCardSerialNumberForProcessId(processId);
							Logger.Debug($"ProcessId: {processId}. SerialNumber: {clientSmartCardSerialNumber}");

							// An unmapped port or a process with no serial number is rejected with
							// 400 before any action runs.
							if (string.IsNullOrEmpty(clientSmartCardSerialNumber))
							{
								throw new RequestValidationException("No process id associated to port number");
							}

							if (action == HttpRequestConstants.Sign)
							{
								// The session header is echoed before the lookup, so it is already
								// on the response if the lookup fails.
								AddSessionIdHeaderFromRequestToResponse(request, response);

								// Get correct session
								if (!_processStore.TryGetValue(clientSmartCardSerialNumber, out TrackedProcess clientSmartCardSession))
								{
									throw new SessionNotFoundException($"SmartCard session for {clientSmartCardSerialNumber} not found");
								}

								// Certificate receives the session's Id, the same value that
								// Activate returned to the client as HttpListenerPort.
								TokenResponse result = new TokenResponse
								{
									CommonName = clientSmartCardSession.Tag,
									Certificate = clientSmartCardSession.Id
								};

								response.StatusCode = (int)HttpStatusCode.OK;
								WriteResponseObjectToOutputStream(result, response);
							}
							else if (action == HttpRequestConstants.Activate)
							{
								Process process = Process.GetProcessById(processId);
								// Verification comes before the body is read or a port is
								// registered. If it fails, or the verify mode setting is invalid,
								// the request ends with 500 and nothing is stored.
								AssemblyVerifier verifier = new AssemblyVerifier(process.MainModule.FileName, AppConfig.GetVerifyMode(), AppConfig.GetCertificateSubject());
								verifier.Verify();

								// The requested lifetime is used only when a new session is
								// created; a reused session keeps the lifetime it already has.
								RegisterRequest sessionRequest = JsonSerializer.FromJson<RegisterRequest>(ReadRequestInputStream(request));
								TrackedProcess sessionEntry;

								if (_processStore.TryGetProcess(clientSmartCardSerialNumber, out sessionEntry))
								{
									Logger.Debug($"Using existing smartcard session: {clientSmartCardSerialNumber} ({sessionEntry.Id})");
								}
								else
								{
									// If Register throws, nothing is added to the store, so the
									// next activate from this client tries again.
									sessionEntry = new TrackedProcess(_httpApiBinding.Register(clientSmartCardSerialNumber), process, sessionRequest.SmartCardSessionValidTimeSeconds);
									_processStore.AddOrUpdateProcess(clientSmartCardSerialNumber, sessionEntry);
									Logger.Debug($"Created new smartcard session: {clientSmartCardSerialNumber} ({sessionEntry.Id})");
								}

								PortResponse result = new PortResponse
								{
									HttpListenerPort = sessionEntry.Id
								};

								response.StatusCode = (int)HttpStatusCode.OK;
								WriteResponseObjectToOutputStream(result, response);
							}
							else
							{
								throw new RequestValidationException($"Not a valid action: {action}");
							}
						}
					}
					catch (Exception e)
					{
						string exceptionMessageFormat = "Error occurred during HttpListener request:\r\n";
						int statusCode = (int)HttpStatusCode.InternalServerError;
						// Only validation and missing-session errors count as client errors (400);
						// everything else becomes 500.
						if (e is RequestValidationException || e is SessionNotFoundException)
						{
							statusCode = (int)HttpStatusCode.BadRequest;
						}
						// A Win32Exception changes only the log text, not the status code.
						if (e is Win32Exception)
						{
							exceptionMessageFormat = "Error occurred during GetExtendedTcpTable call:\r\n";
						}
						Logger.Error(exceptionMessageFormat + e.Message, e);
						// A response already sent or closed (the client went away, the listener
						// answered it itself, or it is the previous request's) refuses the status,
						// and the loop goes on.
						try
						{
							if (response != null)
							{
								response.StatusCode = statusCode;
							}
						}
						catch
						{
						}
					}
					finally
					{
						// Closing the stream sends the reply. The same response object is reused
						// across iterations until the next GetContext replaces it; closing one that
						// is gone throws, which is let pass as above.
						try
						{
							response?.OutputStream.Close();
						}
						catch
						{
						}
					}
				}
			}
			catch (Exception e)
			{
				Logger.Error($"Error occurred when starting HttpListener", e);
			}
			finally
			{
				listener.Stop();
			}
		}

		public void Stop()
		{
			_isRunning = false;
		}

		private static string ReadRequestInputStream(HttpListenerRequest request)
		{
			// Disposing the reader also closes the request's input stream.
			using (StreamReader s = new StreamReader(request.InputStream, Encoding.UTF8))
			{
				return s.ReadToEnd();
			}
		}

		private static void WriteResponseObjectToOutputStream(ApiResponse result, HttpListenerResponse response)
		{
			byte[] resultBytes = Encoding.UTF8.GetBytes(JsonSerializer.ToJson(result));
			Logger.Debug($"Sending response body: {Encoding.UTF8.GetString(resultBytes)}" + ResourceStrings.GetString2(542));
			response.ContentType = HttpRequestConstants.ApplicationJson;
			response.ContentEncoding = Encoding.UTF8;
			// The length is set before any write, so the header matches the UTF-8 byte count. An
			// empty body skips the write and sends length 0.
			response.ContentLength64 = resultBytes.Length;
			if (resultBytes.Length > 0)
			{
				response.OutputStream.Write(resultBytes, 0, resultBytes.Length);
			}
		}

		private static void AddSessionIdHeaderFromRequestToResponse(HttpListenerRequest request, HttpListenerResponse response)
		{
			string sessionId = request.Headers[HttpRequestConstants.SessionIdHeader];
			response.AddHeader(HttpRequestConstants.SessionId, sessionId);
		}

		private string ValidateRequest(HttpListenerRequest request)
		{
			if (request.Url == null)
			{
				throw new RequestValidationException("Request Url is null");
			}

			if (!request.IsSecureConnection)
			{
				throw new RequestValidationException("Only secure connections are allowed");
			}

			if (!request.IsLocal)
			{
				throw new RequestValidationException("Request is not from local host"); // server is running locally, so only allow requests from local host
			}

			// For "/proxy10/sign", Segments is ["/", "proxy10/", "sign"], which becomes ["",
			// "proxy10", "sign"] after trimming. "/proxy10/" has only two segments and is
			// rejected, and any segments past the third are ignored.
			string[] url = request.Url.Segments;
			if (url.Length < 3)
			{
				throw new RequestValidationException("Incorrect length of request Url. Expected minimum 3");
			}

			for (int i = 0; i < url.Length; i++)
			{
				url[i] = url[i].TrimEnd('/');
			}

			// The path comparison is case-sensitive, while the action below is lowercased before
			// matching.
			if (!url[1].Equals(AppConfig.GetServerPath()))
			{
				throw new RequestValidationException("Unexpected second segment of request Url: " + url[1]);
			}

			string action = url[2].ToLower();

			string httpMethod = request.HttpMethod.ToUpper();
			// OPTIONS is accepted only for sign; OPTIONS on any other action fails the POST check
			// below.
			if (httpMethod.Equals(HttpRequestConstants.Options)
			    && action.Equals(HttpRequestConstants.Sign))
			{
				return HttpRequestConstants.Ping;
			}
			
			if (!httpMethod.Equals(HttpRequestConstants.Post))
			{
				throw new RequestValidationException($"Unsupported http method: {request.HttpMethod}");
			}

			return action;
		}
	}

}

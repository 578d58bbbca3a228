/*
 * Sends JSON requests to the server over HttpWebRequest and reads typed replies. The synchronous
 * Execute overloads all funnel into one method. That method adds client, locale and auth headers,
 * writes the body, waits for the response on a worker thread, retries transport failures and hands
 * WebExceptions to ServerConnectivity. ExecuteAsync builds the same kind of request on a pool
 * thread and reports through a caller-supplied AsyncState completion source instead of a return
 * value. The Office app, Office version and Windows version header values are computed once and
 * kept in static fields for later requests.
 */
namespace NorvoNor.UiApi
{
    using System;
    using System.IO;
    using System.Net;
    using System.Runtime.Serialization.Json;
    using System.Threading;
    using System.Threading.Tasks;
    using Helpers;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;


    public class ApiHelper
    {

        /// <summary>
        /// Filled from the first non-blank value and reused by both request paths.
        /// </summary>
        private static string m_sOfficeApp = "";

        private static string m_sOfficeVersion = "";

        private static string m_sWindowsVersion = "";

        /// <summary>
        /// Every overload ends in the full Execute; those without a token send no X-AUTH-TOKEN
        /// header.
        /// </summary>
        public static T Execute<T>(string url, string method) where T : class
        {
            return Execute<T>(url, method, string.Empty, string.Empty);
        }

        public static T Execute<T>(string url, string method, object body) where T : class
        {
            return Execute<T>(url, method, string.Empty, string.Empty, body);
        }
        /// <summary>
        /// Only this overload and the full one can turn on the client-version headers.
        /// </summary>
        public static T Execute<T>(string url, string method, string authToken, bool bSendClientVersion = false) where T : class
        {
            return Execute<T>(url, method, authToken, string.Empty, null, true, bSendClientVersion);
        }
        /// <summary>
        /// Lets the caller drop null properties from the serialized body.
        /// </summary>
        public static T Execute<T>(string url, string method, string authToken, object body, bool ignoreNullValues = false) where T : class
        {
            return Execute<T>(url, method, authToken, string.Empty, body, true, false, ignoreNullValues);
        }

        public static T Execute<T>(string url, string method, string authToken, string model) where T : class
        {
            return Execute<T>(url, method, authToken, model, null);
        }

        public static T Execute<T>(string url, string method, string authToken, string model, object body, bool bRetryOnConnectivityException = true, bool bSendClientVersion = false, bool bIgnoreNullValues = false) where T : class
        {


            try
            {
                // Runs once before the first attempt, not again on retries.
                NorvoNorCF.Get.BeforeExecute(body, url, method);

                Exception exThread = null;

                // With auto-retry on, a transport failure is tried up to five times; otherwise the
                // request is tried once.
                int iCount = NeonGlobals.requestAutoRetry ? 5 : 1;
                for (int iTry = 1; iTry <= iCount; iTry++)
                {

                    try
                    {

                        // Login URLs, and calls that carry a token, skip the disconnected-state
                        // message.
                        if (string.IsNullOrEmpty(authToken) && !ServerConnectivity.IsConnected(false) && !url.Contains("/api/login"))
                        {
                            UserNotification.ShowMessage(Properties.Resources.ApiHelper_Execute_Operation_can_not_proceed_in_the_disconnected_state, null, true);
                        }

                        method = method.ToUpper();
                        HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);

                        req.ContentType = "application/json";
                        req.Accept = "application/json";
                        req.Method = method;
                        // 3600000 ms, one hour, covers getting the request stream and the
                        // response.
                        req.Timeout = 3600000;

                        // The process's default Windows credentials are offered to the proxy and
                        // the server, and PreAuthenticate sends them on later requests to the same
                        // URI without waiting for a challenge.
                        req.Proxy.Credentials = CredentialCache.DefaultCredentials;
                        req.UseDefaultCredentials = true;
                        req.PreAuthenticate = true;

                        // With API logging on, the URL and the body as compact JSON go to the
                        // application log before sending.
                        if (NeonGlobals.isApiLoggingEnabled)
                        {
                            string sRequestBody = JsonConvert.SerializeObject(body, Formatting.None);
                            Logger.Log("Request URL: " + url, LogLevel.Application);
                            Logger.Log("Request Body: " + sRequestBody, LogLevel.Application);
                        }
                        SetOfficeAppInfo(req.Headers);


                        SetLocaleInfo(req.Headers);


                        if (!string.IsNullOrWhiteSpace(authToken))
                        {
                            req.Headers.Add("X-AUTH-TOKEN", authToken);
                        }

                        // X-CLIENT is always "excel", whatever value X-OFFICE-APP carries.
                        req.Headers.Add("X-CLIENT", "excel");

                        // Diagnostic headers describe the OS, install type, Office bitness and
                        // WebView2. Building Webview2RuntimeInfo queries the runtime again on each
                        // such request.
                        if (bSendClientVersion)
                        {
                            req.Headers.Add("X-CLIENT-VERSION", NeonGlobals.clientVersion);
                            var objClientInfo = new ClientInfo();
                            objClientInfo.GetClientInfo();
                            var objWebview2RuntimeInfo = new Webview2RuntimeInfo();
                            req.Headers.Add("X-CLIENT-OSNAME", objClientInfo.OSName);
                            req.Headers.Add("X-CLIENT-OSBIT", objClientInfo.OSBit);
                            req.Headers.Add("X-CLIENT-INSTALLEDTYPE", objClientInfo.InstalledType);
                            req.Headers.Add("X-OFFICE-APP-BIT", objClientInfo.ExcelBit);
                            req.Headers.Add("X-WEBVIEW2RUNTIME-INSTALLED", objWebview2RuntimeInfo.IsWebview2RuntimeIntalled ? "Yes" : "No");
                            req.Headers.Add("X-WEBVIEW2RUNTIME-VERSION", objWebview2RuntimeInfo.Webview2RuntimeVersion);
                            req.Headers.Add("X-WEBVIEW2-Control-ENABLED", NeonGlobals.IsNewBrowserControlEnabledAtMachine ? "Yes" : "No");
                        }

                        // Gzip and deflate replies are decompressed before ParseResponse reads
                        // them.
                        req.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                        // The body is written as JSON, with dates in millisecond format, a literal
                        // Z suffix and invariant culture. A request with no body gets
                        // Content-Length 0 instead.
                        if (body != null)
                        {
                            using (var sw = new StreamWriter(req.GetRequestStream()))
                            {

                                var dateTimeConverter = new IsoDateTimeConverter { DateTimeFormat = "yyyy'-'MM'-'dd'T'HH':'mm':'ss.fff'Z'", Culture = System.Globalization.CultureInfo.InvariantCulture };
                                var jsonSerializerSettings = new JsonSerializerSettings();
                                if (bIgnoreNullValues)
                                {
                                    jsonSerializerSettings.NullValueHandling = NullValueHandling.Ignore;
                                }
                                jsonSerializerSettings.Converters.Add(dateTimeConverter);
                                sw.Write(JsonConvert.SerializeObject(body, jsonSerializerSettings));
                            }
                        }
                        else
                        {
                            req.ContentLength = 0;
                        }
                        WebResponse oWR = null;
                        // GetResponse runs on a separate thread that this thread joins, so the
                        // caller still blocks; any exception from it is rethrown here and reaches
                        // the catch below.
                        ExecuteWorkerAndSync(() =>
                        {
                            oWR = req.GetResponse();
                        });

                        var ret = ParseResponse<T>((HttpWebResponse)oWR);
                        exThread = null;
                        return ret;
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(ex, LogLevel.Error);

                        // A transport failure keeps the first exception, waits 100 ms times the
                        // attempt number (100, 200, 300, 400, 500 ms over five tries) and loops.
                        // Any other exception leaves the loop at once.
                        if (ServerConnectivity.IsConnectionTransportException(ex))
                        {
                            if (exThread.IsNull())
                            {
                                exThread = ex;
                            }
                            System.Threading.Thread.Sleep(100 * iTry);
                        }
                        else
                        {
                            throw ex;
                        }

                    }
                }

                // When every attempt fails with a transport error, the first error is rethrown; if
                // it is a WebException, it reaches the handler below.
                if (!exThread.IsNull())
                {
                    throw exThread;
                }


            }
            catch (WebException oWEx)
            {
                // WebExceptions, whether from a single attempt or rethrown after retries, go to
                // ServerConnectivity with the original arguments, and its return value becomes
                // this call's result.
                return ServerConnectivity.HandleWebException4Execute<T>(oWEx, url, method, model, body, bRetryOnConnectivityException, bSendClientVersion);

            }
            catch (Exception ex)
            {
                // Other failures are shown to the user and then rethrown.
                UserNotification.ShowMessage(ex, null, false);
                throw ex;
            }

            T empty = default(T);
            return empty;
        }

        /// <summary>
        /// Sets the Office app, Office version, .NET version and OS version headers. The .NET
        /// version is looked up on every call, while the others are cached after their first
        /// non-blank value.
        /// </summary>
        private static void SetOfficeAppInfo(WebHeaderCollection headers)
        {
            if (string.IsNullOrWhiteSpace(m_sOfficeApp))
            {
                // Unrecognised app types send "UNKNOWN".
                switch (NorvoNorCF.Get.OfficeAppType)
                {
                    case OfficeApp.Excel:
                        {
                            m_sOfficeApp = "XL";
                            break;
                        }
                    case OfficeApp.PPT:
                        {
                            m_sOfficeApp = "PPT";
                            break;
                        }
                    case OfficeApp.Word:
                        {
                            m_sOfficeApp = "WORD";
                            break;
                        }
                    default:
                        {
                            m_sOfficeApp = "UNKNOWN";
                            break;
                        }
                }
            }

            headers["X-OFFICE-APP"] = m_sOfficeApp;

            if (string.IsNullOrWhiteSpace(m_sOfficeVersion))
            {
                m_sOfficeVersion = NorvoNorCF.Get.OfficeAppVersion;
            }
            headers["X-OFFICE-APP-VERSION"] = m_sOfficeVersion;

            var oDotNETVersion = DotNETVersion.GetInstalledVersionInfo();
            if (oDotNETVersion.NotNull())
            {
                headers["X-DOTNET-VERSION"] = oDotNETVersion.m_sVersion;
            }

            if (string.IsNullOrWhiteSpace(m_sWindowsVersion))
            {
                m_sWindowsVersion = Environment.OSVersion.VersionString;
            }

            headers["X-OS-VERSION"] = m_sWindowsVersion;
        }

        /// <summary>
        /// Runs the action on a new dedicated thread and joins it, so the caller waits as if the
        /// call were direct. An exception the worker caught is rethrown on the caller's thread.
        /// </summary>
        public static void ExecuteWorkerAndSync(System.Action oAction)
        {
            Exception oThreadEx = null;
            Thread oThread = new Thread(() => { SafeExecute(oAction, out oThreadEx); });
            oThread.Start();
            oThread.Join();
            if (oThreadEx.NotNull())
            {
                throw oThreadEx; //transfer exception from worker thread to main thread
            }
        }

        /// <summary>
        /// Lets no exception escape: it is logged and returned through oEx, which is null on
        /// success.
        /// </summary>
        public static void SafeExecute(System.Action oAction, out Exception oEx)
        {
            oEx = null;
            try
            {
                oAction.Invoke();
            }
            catch (Exception ex)
            {
                oEx = ex;
                Logger.Log(oEx, LogLevel.Error);
            }
        }

        private static void SetLocaleInfo(WebHeaderCollection arHeaders)
        {
            // Sends the current culture name, e.g. "en-US".
            arHeaders["Accept-Language"] = System.Globalization.CultureInfo.CurrentCulture.Name;
            var offset = TimeZoneInfo.Local.GetUtcOffset(DateTime.Now);
            // Turns the offset into decimal hours. +05:30 gives 5.5, and -03:30 gives -3.5 because
            // Hours and Minutes both carry the sign. It is the offset at this moment, so daylight
            // saving is included.
            var localOffset = (double)offset.Hours + ((double)offset.Minutes / 60);
            arHeaders["X-UTC-OFFSET"] = localOffset.ToString();
        }

        /// <summary>
        /// Reads the whole body; when T is string the body is returned as is, otherwise it is
        /// deserialized as JSON into T. A null response throws. A parse failure is logged with the
        /// URI and raw body, then rethrown.
        /// </summary>
        public static T ParseResponse<T>(WebResponse resp) where T : class
        {
            if (resp.IsNull())
            {
                Logger.Log("ParseResponse() - resp is NULL", LogLevel.Error);
                throw new Exception("ParseResponse() - resp is NULL");
            }
            T oResult = default(T);
            string sValue = string.Empty;
            using (var sr = new StreamReader(resp.GetResponseStream()))
            {
                try
                {
                    sValue = sr.ReadToEnd();
                    if (typeof(T) == typeof(string))
                    {
                        oResult = (T)(object)sValue.ToString();
                    }
                    else
                    {
                        oResult = JsonConvert.DeserializeObject<T>(sValue);
                    }

                    if (NeonGlobals.isApiLoggingEnabled)
                    {
                        Logger.Log("ParseResponse: " + sValue, LogLevel.Application);
                    }

                    return oResult;
                }
                catch (Exception exParse)
                {
                    Logger.Log("Exception in ParseResponse: " + resp.ResponseUri + Environment.NewLine + sValue + Environment.NewLine + exParse, LogLevel.Application);
                    throw exParse;
                }
            }
        }


        #region Asynchronous execute

        /// <summary>
        ///     Asynchronous execution
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="oReturnState">Container for Task, Request, Cancelled properties</param>
        public static async Task ExecuteAsync<T>(string url, string method, string authToken, object body,
            AsyncState<T> oReturnState, CancellationToken ct = default(CancellationToken), System.Action oProgress = null) where T : class
        {
            // Installs a Windows Forms synchronization context when the calling thread has none,
            // so the await below resumes through it.
            if (SynchronizationContext.Current == null)
            {
                SynchronizationContext.SetSynchronizationContext(new System.Windows.Forms.WindowsFormsSynchronizationContext());
            }

            // As in Execute, the disconnected message is shown when there is no token and no
            // connection; here there is no login exemption.
            if (string.IsNullOrEmpty(authToken) && !ServerConnectivity.IsConnected(false))
            {
                UserNotification.ShowMessage(Properties.Resources.ApiHelper_Execute_Operation_can_not_proceed_in_the_disconnected_state, null, true);
            }

            var req = (HttpWebRequest)WebRequest.Create(url);
            // The per-host connection limit depends on the EnableAxisQueryApiForEbr flag; the
            // chosen limit is logged.
            req.ServicePoint.ConnectionLimit = NeonGlobals.EnableAxisQueryApiForEbr
                ? NeonGlobals.EbrPerf_MaxNoOfConcurrentAPICalls
                : NeonGlobals.MaxNoOfConcurrentAPICalls;

            Logger.Log("ServicePoint.ConnectionLimit: " + req.ServicePoint.ConnectionLimit
            + ":: EnableAxisQueryApiForEbr: " + NeonGlobals.EnableAxisQueryApiForEbr, LogLevel.Application);


            // The request and completion source go into oReturnState before anything is sent, so
            // the caller can cancel or wait through it as soon as control returns.
            oReturnState.SetRequest(req);
            var taskCompletionSource = new TaskCompletionSource<T>();
            oReturnState.TCS = taskCompletionSource;

            // Cancelling ct aborts the request and marks the task cancelled; the registration is
            // disposed when the method leaves this block.
            using (var oCancellationTokenRegistration = ct.Register(() =>
            {
                req.Abort();
                taskCompletionSource.TrySetCanceled(ct);
            }))
            {
                try
                {
                    // Request setup, including writing the body, runs on the thread pool; GET
                    // requests never send a body here.
                    await Task.Run(() =>
                    {
                        req.ContentType = "application/json";
                        req.Accept = "application/json";
                        method = method.ToUpper();
                        req.Method = method;
                        req.Timeout = 3600000;

                        if (NeonGlobals.isApiLoggingEnabled)
                        {
                            string sRequestBody = JsonConvert.SerializeObject(body, Formatting.None);
                            Logger.Log("Request URL: " + url, LogLevel.Application);
                            Logger.Log("Request Body: " + sRequestBody, LogLevel.Application);
                        }

                        SetOfficeAppInfo(req.Headers);

                        if (!string.IsNullOrWhiteSpace(authToken))
                        {
                            req.Headers.Add("X-AUTH-TOKEN", authToken);
                        }

                        req.Headers.Add("X-CLIENT", "excel");

                        req.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                        if (req.Method != "GET" && body != null)
                        {
                            using (var sw = new StreamWriter(req.GetRequestStream()))
                            {
                                var dateTimeConverter = new IsoDateTimeConverter { DateTimeFormat = "yyyy'-'MM'-'dd'T'HH':'mm':'ss.fff'Z'", Culture = System.Globalization.CultureInfo.InvariantCulture };
                                var jsonSerializerSettings = new JsonSerializerSettings();
                                jsonSerializerSettings.Converters.Add(dateTimeConverter);
                                sw.Write(JsonConvert.SerializeObject(body, jsonSerializerSettings));
                            }
                        }
                    }).ContinueWith(task =>
                    {
                        // A setup failure, like a failed response below, is reported through the
                        // completion source with its innermost exception rather than thrown.
                        if (task.Status == TaskStatus.Faulted)
                        {
                            oReturnState.TCS.TrySetException(task.Exception.GetBaseException());
                            return;
                        }
                        // This continuation is attached to the outer one, so the await finishes
                        // only after the response has been parsed and stored.
                        req.GetResponseAsync().ContinueWith(responseTask =>
                        {
                            if (responseTask.Status == TaskStatus.Faulted)
                            {
                                oReturnState.TCS.TrySetException(responseTask.Exception.GetBaseException());
                                return;
                            }
                            using (var resp = responseTask.Result)
                            {
                                // The parsed result goes to the completion source, then oProgress
                                // runs once for each successful response.
                                taskCompletionSource.SetResult(ParseResponse<T>(resp));
                                oProgress?.Invoke();
                            }
                        }, TaskContinuationOptions.AttachedToParent);
                    }, TaskContinuationOptions.AttachedToParent);
                }
                catch (WebException e)
                {
                    Logger.Log(e, LogLevel.Error);
                    // A WebException that arrives after cancellation surfaces as
                    // OperationCanceledException carrying the token.
                    if (ct.IsCancellationRequested)
                    {
                        throw new OperationCanceledException(e.Message, e, ct);
                    }
                    throw;
                }
                catch (AggregateException e)
                {
                    Logger.Log(e.GetBaseException(), LogLevel.Error);
                    oReturnState.TCS.TrySetException(e.GetBaseException());
                }
            }
        }

        /// <summary>
        /// Unwraps to the innermost exception, and for an aggregate to its first flattened inner
        /// one. WebExceptions go to ServerConnectivity, and task cancellation becomes a plain
        /// exception with an empty message. Anything else shows the outer exception's message.
        /// </summary>
        public static void ProcessAsyncException(Exception oEx, System.Action onConnectivityError)
        {
            Exception ex = oEx.GetBaseException();
            if (ex is AggregateException)
            {
                ex = (ex as AggregateException).Flatten().InnerExceptions[0];
            }
            if (ex is WebException webException)
            {
                ServerConnectivity.HandleWebException4AsyncExecute(webException);
            }
            else if (ex is TaskCanceledException)
            {
                throw new Exception("");
            }
            else
            {
                UserNotification.ShowMessage(oEx.Message, null, false);
            }
        }

        #endregion
    }
}

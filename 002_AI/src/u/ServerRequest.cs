/*
 * Sends one typed request to a JSON server endpoint and hands the decoded payload to callbacks.
 * The constructors choose the HTTP verb, from the presence of a form or from attributes on T, and
 * call Init, which stores the body and combines caller headers with the default header set.
 * SubmitRequest is a coroutine that builds and sends a UnityWebRequest and parses the body into
 * ServerResponse<T>, either inline or on a thread-pool worker through ParseJsonAsync. It retries
 * server failures when no error handler is given, then calls the success or error handler or shows
 * a lost-connection dialog.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;


namespace u
{
    using Newtonsoft.Json;
using System.Reflection;
using System.Text;
using Trackmania;

using Object = UnityEngine.Object;

public class ServerRequest<T>
{
    protected byte[] postData;
    protected string[] urlParams;
    public RequestType requestType = RequestType.GET;
    protected Dictionary<string, string> headers;

    // we can access this when the Response onEnd callback is called
    public ServerResponse<T> response { get; protected set; }

    public virtual string Endpoint { get; set; }

    public bool useGet { get => requestType == RequestType.GET; }
    public bool usePost { get => requestType == RequestType.POST; }
    public bool useDelete { get => requestType == RequestType.DELETE; }
    public bool usePurge { get => requestType == RequestType.PURGE; }

    /// <summary>
    /// With no caller headers, the default dictionary itself is stored. Otherwise the defaults are
    /// merged into the caller's dictionary with Photon's Merge, and that dictionary is kept.
    /// </summary>
    public void Init(byte[] _postData, string[] _urlParams, Dictionary<string, string> _headers, RequestType _requestType, bool isDebug) {
        requestType = _requestType;
        postData = _postData;
        urlParams = _urlParams;
        var defaultHeaders = (isDebug ? UGen.garmerioDebugHeaders : UGen.garmerioHeaders);
        if (_headers == null) {
            headers = defaultHeaders;
            return;
        }
        headers = _headers;
        Photon.Realtime.Extensions.Merge(headers, defaultHeaders);
    }

    /// <summary>
    /// A form makes the request a POST carrying the form's data and headers; no form means a GET
    /// with no body.
    /// </summary>
    public ServerRequest(WWWForm _postData = null, string[] _urlParams = null, bool isDebug = false) {
        var form = _postData;
        var type = _postData == null ? RequestType.GET : RequestType.POST;
        Init(form?.data, _urlParams, form?.headers, type, isDebug);
    }

    public ServerRequest(string _endpoint, WWWForm form = null, bool isDebug = false) {
        var _postData = form;
        // The verb comes from attributes on T, checked in the order GET, DELETE, PURGE; a type
        // with none of them is sent as POST. Endpoint is assigned after Init.
        var type = (typeof(T).IsDefined(typeof(ResponseGET)) ? RequestType.GET : typeof(T).IsDefined(typeof(ResponseDELETE)) ? RequestType.DELETE : typeof(T).IsDefined(typeof(ResponsePURGE)) ? RequestType.PURGE : RequestType.POST);
        Init(_postData?.data, null, _postData?.headers, type, isDebug);
        Endpoint = _endpoint;
    }

    /// <summary>
    /// Builds a message from the type name, then the response code and error text when www is
    /// given, then the status and errors parsed from text as ErrorResponse. A parse failure is
    /// logged and the message built so far is returned.
    /// </summary>
    string GetErrors(string text, UnityWebRequest www) {
        string msg = typeof(T).ToString();
        if(www != null) {
            msg += string.Format("{0}{1}", www.responseCode, www.error);
        }
        if(text != null) {
            try {
                var response = JsonConvert.DeserializeObject<ErrorResponse>(text);
                msg += " " + response.status;
                if(response.errors != null)
                    msg += " " + response.errors;
            } catch(Exception) {
                Debug.LogError("FailedToParse:" + text);
            }
        }
        return msg;
    }

    string GetJsonText(byte[] bytes) {
        return System.Text.Encoding.UTF8.GetString(bytes);
    }

    public IEnumerator SubmitRequest(Action<T> successHandler, 
                                     Action<ErrorMap> errorHandler, 
                                     bool isBlocking) {
        string logTime = DateTime.Now.ToLongTimeString();
        string endPointUtilLog = useGet ? "[GET] " : usePost ? "[POST] " : useDelete ? "[DELETE] " : usePurge ? "[PURGE]: " : "[UNKNOWN] ";
        endPointUtilLog += "[" + logTime + "] ";
        UGen.LogCrashlytics(typeof(T).ToString() + " " + Endpoint);
                                         
        // One counter serves both the server-error retries and the empty-body retries.
        int failCount = 0;

        UnityWebRequest www = null;
        while (true) {
            // Checked at the top of each attempt, so a shutdown also stops pending retries; this
            // exit calls neither handler.
            if (StatisticsManager.tokenIsClosed) yield break; // Don't try ANYTHING with server if we're shutting down!   
            www = new UnityWebRequest(Endpoint);
            www.timeout = 120;

            switch(requestType) {
                case RequestType.GET: {
                    www.method = "GET";
                        // A GET sends no body; postData given with a GET only raises an exception
                        // report and is then ignored.
                        if(postData != null) {
                            UGen.Exception("Get combined with post data on: " + typeof(T), null);
                        }
                        break;
                }
                case RequestType.DELETE: {
                    www.uploadHandler = new UploadHandlerRaw(postData);
                    www.method = "DELETE";
                    break;
                }
                case RequestType.PURGE: {
                    // PURGE sets the method only; no upload handler is attached.
                    www.method = "PURGE";
                    break;
                }
                case RequestType.POST:
                default: {
                    www.uploadHandler = new UploadHandlerRaw(postData);
                    www.method = "POST";
                        break;
                }
            }
            // Content-Type is set first and the stored headers are applied after it.
            www.SetRequestHeader("Content-Type", "application/x-www-form-urlencoded");
            foreach(var entry in headers) {
                www.SetRequestHeader(entry.Key, entry.Value);
            }
            www.downloadHandler = new DownloadHandlerBuffer();

            // The in-flight counter is raised before the send and lowered after it resumes.
            ++LoginManager.wwwsInFlight;
            yield return www.SendWebRequest();
            --LoginManager.wwwsInFlight;
            
            byte[] datBytes = www.downloadHandler.data;
            // Server errors (5xx or 404) that carry error text are reported at once, before
            // parsing; they may still be retried below.
            if(!UGen.IsNullOrEmpty(www.error) && (www.responseCode >= 500 || www.responseCode == 404)) {
                ServerRequestFB.SendErrorToRollbar(www);
                Debug.LogError("Error send to rollbar; endpoint: (" + www.url + ")");
            } else {
                if(IsVerbose()) // extra debug message available per endpoint for request types
                    UGen.LogWww(www, typeof(T).ToString());

                if(www.url.Contains("end")) {
                    Debug.LogError(www.url);
                    Debug.LogError(www.downloadHandler.text);
                }
            }

            if(!UGen.IsNullOrEmpty(datBytes)) {

                // Bodies under 256 bytes are parsed inline; larger ones are parsed on a
                // thread-pool worker while the coroutine yields frames.
                if(www.downloadedBytes < 256) {
                    try {
                        // Types marked ResponseFastParse use Unity's JsonUtility; all other types
                        // use Newtonsoft.
                        response = typeof(T).IsDefined(typeof(ResponseFastParse)) ?
                            JsonUtility.FromJson<ServerResponse<T>>(Encoding.UTF8.GetString(datBytes)) :
                                    JsonConvert.DeserializeObject<ServerResponse<T>>(Encoding.UTF8.GetString(datBytes));
                    } catch(Exception e) {
                        UGen.LogException(e);
                        www.Dispose();
                        // A body that fails to parse ends the request with no retry, passing an
                        // empty ErrorMap to the error handler.
                        if(errorHandler != null) {
                            errorHandler.Invoke(new ErrorMap());
                        }
                        yield break;
                    }
                } else {
                    response = null;
                    System.Threading.ThreadPool.QueueUserWorkItem(ParseJsonAsync, datBytes); // this will asynchronously complete the JSON parse, but errors are handled later
                    int counter = 0;
                    // Polls once per frame until the worker sets response, giving up after about
                    // 600 frames (about ten seconds at 60 fps). ParseJsonAsync leaves response
                    // null on failure, so a parse error also ends up here.
                    while (response == null) {
                        yield return null;
                        if (++counter > 10 * 60) {
                            break;
                        }
                    }
                    if (response == null)
                    {
                        ServerRequestFB.SendErrorToRollbar(www, "JsonParseFail");
                        SingleModalContent<DialogBox>.instance.OpenErrorNotification("Lost connection to server. Please restart and try again.", StatisticsManager.Quit, "Okay");
                        www.Dispose();
                        yield break;
                    }
                }

                // This status is the one inside the JSON body, not the HTTP code. When an error
                // handler is present, this retry block is skipped and the handler receives
                // response.errors below.
                if(response.status >= 500 || response.status == 404) {
                    if(errorHandler == null) {

                        // kill the request and notify the user if we failed too many times
                        if(failCount++ >= 3) {
                            // Entered once failCount has already reached 3 through earlier
                            // retries. The request is reported, the lost-connection dialog is
                            // shown, and no handler is called.
                            ServerRequestFB.SendErrorToRollbar(www);
                            SingleModalContent<DialogBox>.instance.OpenErrorNotification("Lost connection to server. Please restart and try again.", StatisticsManager.Quit, "Okay");
                            www.Dispose();
                            yield break; // we were not using the onError call back, and we really want to report the error to server logs
                        }

                        // try to send the request again
                        www.Dispose(); // destroy the failed request
                        www = null;
                        yield return new WaitForSeconds(2f); // delay, then retry
                        continue;
                    }
                }

                // A 401 carries player restrictions: the body is parsed again as
                // PlayerRestrictionsResponse and passed on. The error handler still runs below,
                // since 401 is not 200.
                if(response.status == 401) {
                    ServerRequestFB.SendDebugMsgToRollbar(www, "Error 401");
                    var infractionResponse = JsonConvert.DeserializeObject<ServerResponse<PlayerRestrictionsResponse>>(Encoding.UTF8.GetString(datBytes));
                    InfractionMananger.instance.HandleResponse(infractionResponse.data);
                }
                
                // check if it was an error, but don't try even HTTP 500 errors more than 3 more times
                if (response.status != 200) {
                    if(errorHandler == null) {
                        if(response.status >= 500 || response.status == 404) {
                            ServerRequestFB.SendErrorToRollbar(www);
                        }
                    }

                    errorHandler?.Invoke(response.errors);
                } else {
                    endPointUtilLog += Endpoint;
                    successHandler?.Invoke(response.data);
                }
                // Every path that received a body disposes the request here and ends the
                // coroutine.
                www.Dispose();
                yield break;

            } else {
                
                // sometimes the bytes come back null, but windows still returns success,
                // in which case we retry again, if we surpass our limit, then we abort the request
                // and treat it as a regular server error.
                if(failCount++ < 4 && errorHandler == null) {
                    // An empty body with no error handler is retried while failCount is below 4,
                    // sharing the counter with server-error retries; with a handler, the loop ends
                    // at once.
                    www.Dispose(); // destroy the failed request
                    www = null;
                    yield return new WaitForSeconds(2f); // delay, then retry
                    continue;
                }
                break;
            }
        }

        // check for errors, if we don't have a handler, just go ahead and send this error to rollbar so it's not ignored
        if(errorHandler == null) {
            if(www.responseCode >= 500 || www.responseCode == 404)
                ServerRequestFB.SendErrorToRollbar(www);
        }

        endPointUtilLog += $" [ERROR ({www.responseCode})] [{logTime}] {Endpoint}";
        // Reached only after an empty body that is not retried; the error handler gets an empty
        // ErrorMap.
        errorHandler?.Invoke(new ErrorMap());
        www.Dispose();
    }

    /// <summary>
    /// Runs on a thread-pool thread. On failure it logs the exception and leaves response
    /// untouched, which SubmitRequest sees as null.
    /// </summary>
    public void ParseJsonAsync(object bytes) {
        try {
            var json = Encoding.UTF8.GetString((byte[])bytes);
            response = typeof(T).IsDefined(typeof(ResponseFastParse)) ? JsonUtility.FromJson<ServerResponse<T>>(json) : 
                                                                        JsonConvert.DeserializeObject<ServerResponse<T>>(json);
        } catch(Exception e) {
            UGen.LogException(e);
        }
    }

    /// <summary>
    /// Despite its name, this parses on the calling thread by converting the string to UTF-8 and
    /// calling ParseJsonAsync directly; a null string ends in a logged exception.
    /// </summary>
    public void ParseJsonSync(string bytes) {
        this.ParseJsonAsync(bytes != null ? Encoding.UTF8.GetBytes(bytes) : null); // this seems to hardly block the thread anyway
    }

    /// <summary>
    /// Subclasses return true to have each response that is not a reported server error logged
    /// through UGen.LogWww.
    /// </summary>
    public virtual bool IsVerbose() {
        return false; // provide the option to debug_logmsg all responses coming back for the ServerRequest<typed>
    }

}}

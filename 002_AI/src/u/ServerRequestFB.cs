/*
 * Sends FlatBuffers requests and reports failed web requests to RollbarNotifier. A ServerFlags
 * value packs the verb and the base server into one number, which ServerFBHelpers decodes. Send
 * joins that base with a relative path, sends the request with shared and caller headers, retries
 * server errors or empty bodies when no error handler is given, and decodes a 200 body as an
 * HTTPResponse. The Get and GetN helpers then pull typed tables out of that response by model type
 * or by key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Networking;
using Daldatec;
using FlatBuffers;

using System.Text;

using Object = UnityEngine.Object;

namespace u
{
    using Newtonsoft.Json;

    public static class ServerFBHelpers {

        /// <summary>
        /// Indexed by bits 4 to 7 of a ServerFlags value; it has five entries, so values 5 to 15 in
        /// those bits throw IndexOutOfRangeException.
        /// </summary>
        static readonly string[] verbs = new[] { "POST", "GET", "DELETE", "PURGE", "HEAD" };
        /// <summary>
        /// Indexed by bits 0 to 3 of a ServerFlags value; it has ten entries, so values 10 to 15
        /// throw.
        /// </summary>
        static readonly string[] endpoints = new[] { Server.game, Server.auth, Server.gameV1, Server.email, Server.admin, Server.inventory, Server.marketplace, Server.player, Server.progression, Server.social };
        /// <summary>
        /// Enum.GetNames orders names by value, and the helpers index this array by numeric body
        /// type, so a match is found only when Model values run from 0 without gaps.
        /// </summary>
        static readonly string[] modelNames = Enum.GetNames(typeof(Model));

        public static string GetVerb(this ServerFlags flags) {
            // Example: for flags 0x13, (0x13 & 0xF0) >> 4 is 1, giving "GET", and GetEndpoint
            // takes 0x13 & 0x0F = 3, giving Server.email.
            return verbs[((int)flags & 0xF0) >> 4];
        }

        public static string GetEndpoint(this ServerFlags flags) {
            return endpoints[(int)flags & 0x0F];
        }

        /// <summary>
        /// Returns the first body whose model type name equals the name of T; if none matches, it
        /// throws a DevException naming T and the body count.
        /// </summary>
        public static T Get<T>(this HTTPResponse h) where T : struct, IFlatbufferObject {

            for(int ix = 0; ix < h.BodyLength; ix++) {
                var data = h.Body(ix);
                if(data.HasValue && modelNames[(int)data.Value.BodyType] == typeof(T).Name)
                    return data.Value.Body<T>().Value;
            }
            throw new UGen.DevException($"MissingData_{typeof(T).Name}_{h.BodyLength}");
        }

        /// <summary>
        /// Same search as Get, but returns null instead of throwing.
        /// </summary>
        public static T? GetN<T>(this HTTPResponse h) where T : struct, IFlatbufferObject {

            for(int ix = 0; ix < h.BodyLength; ix++) {
                var data = h.Body(ix);
                if(data.HasValue && modelNames[(int)data.Value.BodyType] == typeof(T).Name)
                    return data.Value.Body<T>();
            }
            return default;
        }

        /// <summary>
        /// Matches on the body's key instead of its type, so the caller must ask for the right T;
        /// this code does not compare the body type.
        /// </summary>
        public static T Get<T>(this HTTPResponse h, string key) where T : struct, IFlatbufferObject {

            for(int ix = 0; ix < h.BodyLength; ix++) {
                var data = h.Body(ix);
                if(data.HasValue && data.Value.Key == key)
                    return data.Value.Body<T>().Value;
            }
            throw new UGen.DevException($"MissingKey_{key}_{h.BodyLength}");
        }

        public static T? GetN<T>(this HTTPResponse h, string key) where T : struct, IFlatbufferObject {

            for(int ix = 0; ix < h.BodyLength; ix++) {
                var data = h.Body(ix);
                if(data.HasValue && data.Value.Key == key)
                    return data.Value.Body<T>();
            }
            return default;
        }

        /// <summary>
        /// Returns null when the string table is absent.
        /// </summary>
        public static string S(this Daldatec.String? s) {
            return s?.Value;
        }
    }

    public static class ServerRequestFB {

        /// <summary>
        /// The custom fields hold the URL, method, status, downloaded byte count and Content-Type,
        /// plus each response header under "R:" and, for form-encoded bodies, each form field under
        /// "F:". A given message is prefixed to the error text.
        /// </summary>
        internal static void SendErrorToRollbar(UnityWebRequest www, string message = null) {
            var custom = new Dictionary<string, string>();

            // set the body
            var body = message != null ? message + www.error : www.error;
            custom["url"] = www.url;

            // set headers
            var headers = www.GetResponseHeaders();
            foreach(var pair in headers) {
                custom["R:" + pair.Key] = pair.Value;
            }
            custom["method"] = www.method;
            custom["status"] = www.responseCode.ToString();
            custom["bytes"] = www.downloadedBytes.ToString();
            var type = www.GetRequestHeader("Content-Type");
            if(type != null)
                custom["contenttype"] = type;

            if(www.uploadHandler != null) {

                // check that we're intrepretting the upload data correctly
                if(type == "application/x-www-form-urlencoded") {

                    // decode form encoded data (a=b&c=d&e=f)
                    var data = Encoding.UTF8.GetString(www.uploadHandler.data);
                    // Example: "a=b&c=d" adds F:a = b and F:c = d, while a part like "x" or
                    // "a=b=c" does not split into exactly two pieces and is logged as malformed.
                    foreach(var datum in data.Split('&')) {
                        var pair = datum.Split('=');
                        if(pair.Length == 2) {
                            custom["F:" + UnityWebRequest.UnEscapeURL(pair[0])] = UnityWebRequest.UnEscapeURL(pair[1]);
                        } else {
                            Debug.LogError("Malformed: " + datum);
                        }
                    }
                }


            }

            RollbarNotifier.ErrorMsg(body, custom);
        }

        /// <summary>
        /// Gathers the same fields as SendErrorToRollbar but sends them as a debug message rather
        /// than an error.
        /// </summary>
        internal static void SendDebugMsgToRollbar(UnityWebRequest www, string message = null) {
            var custom = new Dictionary<string, string>();

            // set the body
            var body = message != null ? message + www.error : www.error;
            custom["url"] = www.url;

            // set headers
            var headers = www.GetResponseHeaders();
            foreach(var pair in headers) {
                custom["R:" + pair.Key] = pair.Value;
            }
            custom["method"] = www.method;
            custom["status"] = www.responseCode.ToString();
            custom["bytes"] = www.downloadedBytes.ToString();
            var type = www.GetRequestHeader("Content-Type");
            if(type != null)
                custom["contenttype"] = type;

            if(www.uploadHandler != null) {

                // check that we're intrepretting the upload data correctly
                if(type == "application/x-www-form-urlencoded") {

                    // decode form encoded data (a=b&c=d&e=f)
                    var data = Encoding.UTF8.GetString(www.uploadHandler.data);
                    foreach(var datum in data.Split('&')) {
                        var pair = datum.Split('=');
                        if(pair.Length == 2) {
                            custom["F:" + UnityWebRequest.UnEscapeURL(pair[0])] = UnityWebRequest.UnEscapeURL(pair[1]);
                        } else {
                            Debug.LogError("Malformed: " + datum);
                        }
                    }
                }


            }

            RollbarNotifier.DebugMsg(body, custom);
        }


        public static IEnumerator Send(
            string relativeEndpoint,
            byte[] _postData,
            Dictionary<string, string> _headers,
            ServerFlags flags,
            Action<HTTPResponse> successHandler,
            Action<int, string> errorHandler,
            bool isBlocking) {
            // The base URL comes from the flag's low four bits, with the relative path appended;
            // for example, endpoint bits 0 give Server.game followed by relativeEndpoint.
            var Endpoint = flags.GetEndpoint() + relativeEndpoint;

            UGen.LogCrashlytics(Endpoint);

            int failCount = 0;


            UnityWebRequest www = null;
            long responseCode = 0;
            string error = null;
            while(true) {
                if(StatisticsManager.tokenIsClosed) yield break; // Don't try ANYTHING with server if we're shutting down!   
                www = new UnityWebRequest(Endpoint);
                www.timeout = 120;

                // The verb comes from the flag's bits 4 to 7; a body is attached only when
                // _postData is non-null, whatever the verb.
                www.method = flags.GetVerb();
                if(_postData != null) {
                    www.uploadHandler = new UploadHandlerRaw(_postData);
                }
                // Headers are set in the order Content-Type, the shared flatBufferHeaders, then
                // the caller's headers, so caller headers are set last.
                www.SetRequestHeader("Content-Type", "application/x-www-form-urlencoded");
                foreach(var entry in UGen.flatBufferHeaders) {
                    www.SetRequestHeader(entry.Key, entry.Value);
                }
                if(_headers != null)
                    foreach(var entry in _headers) {
                        www.SetRequestHeader(entry.Key, entry.Value);
                    }
                www.downloadHandler = new DownloadHandlerBuffer();

                ++LoginManager.wwwsInFlight;
                yield return www.SendWebRequest();
                --LoginManager.wwwsInFlight;

                byte[] datBytes = www.downloadHandler.data;
                // Kept outside the loop so the final error call can report the last attempt's code
                // and error text.
                responseCode = www.responseCode;
                error = www.error;
                // A 5xx or 404 response with error text is reported at once, even if it is retried
                // later.
                if(!UGen.IsNullOrEmpty(error))
                    if(www.responseCode >= 500 || www.responseCode == 404) {
                        ServerRequestFB.SendErrorToRollbar(www);
                        Debug.LogError("Error send to rollbar; endpoint: (" + www.url + ")");
                    }

                if(!UGen.IsNullOrEmpty(datBytes)) {

                    // Unlike ServerRequest, decisions here use the HTTP response code, not a
                    // status inside the body.
                    if(responseCode >= 500 || responseCode == 404) {
                        if(errorHandler == null) {

                            // kill the request and notify the user if we failed too many times
                            if(failCount++ >= 3) {
                                // Entered once failCount has already reached 3, after three
                                // retries two seconds apart. The request is reported, the
                                // lost-connection dialog is shown, and no handler is called.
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

                    // Any non-200 code that comes with a body, including 5xx or 404 when an error
                    // handler exists, goes to the error handler with the code and error text.
                    if(responseCode != 200) {
                        if(errorHandler == null) {
                            if(responseCode >= 500 || responseCode == 404) {
                                ServerRequestFB.SendErrorToRollbar(www);
                            }
                        }

                        errorHandler?.Invoke((int)responseCode, error);
                    } else {
                        if(successHandler != null) {
                            // The body is decoded only when there is a success handler; the
                            // HTTPResponse reads directly from the downloaded buffer.
                            var response = HTTPResponse.GetRootAsHTTPResponse(new ByteBuffer(www.downloadHandler.data));
                            successHandler.Invoke(response);
                        }
                    }
                    www.Dispose();
                    yield break;
                }
                else {
                    // sometimes the bytes come back null, but windows still returns success,
                    // in which case we retry again, if we surpass our limit, then we abort the request
                    // and treat it as a regular server error.
                    if(failCount++ < 4 && errorHandler == null) {
                        // An empty body with no error handler is retried while failCount is below
                        // 4, sharing the counter with server-error retries; with a handler, the
                        // loop ends at once.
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

            // Reached only after an empty body that is not retried; the error handler gets the
            // last response code and the error text.
            errorHandler?.Invoke((int)responseCode, www.error);
            www.Dispose();
        }
    }
}

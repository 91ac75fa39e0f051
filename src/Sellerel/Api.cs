/*
 * Queues HTTP calls to a configured server and sends them one at a time from Update. Post and Get
 * append a method string and a Request to two parallel lists. Update takes the head of both once
 * nothing is in flight and the minimum interval has passed. _request then builds the URL and
 * UnityWebRequest, and handleRequest waits for the reply and finishes the Request. The
 * processingRequest flag is shared by these steps and keeps a single request outstanding. The
 * session token is kept in PlayerPrefs and attached to every request; Login stores it and Logout
 * clears it.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.Networking;
using LitJson;

namespace Sellerel
{
    public class Api : MonoBehaviour
    {
        /// <summary>
        /// Assigned in Awake; every static method dereferences it, so they need a scene object
        /// whose Awake has already run.
        /// </summary>
        public static Api instance { get; private set; }

        public string secureDomain;
        public string unsecureDomain;

        /// <summary>
        /// Seconds between starting one dequeued request and the next, compared against
        /// Time.realtimeSinceStartup, so game time scaling does not affect it.
        /// </summary>
        public float minimumRequestInterval = 0.1f;
        private float nextRequestTime;
        /// <summary>
        /// True from dequeue until _request rejects the call or handleRequest's send returns;
        /// Update starts nothing new while it is set.
        /// </summary>
        private bool processingRequest = false;

        /// <summary>
        /// Parallel queues: requestMethods[i] is the HTTP method for requests[i], kept in step
        /// because Post, Get and Update add and remove from both together.
        /// </summary>
        List<string> requestMethods = new List<string>();
        List<Request> requests = new List<Request>();

        public Api()
        {

        }

        void Awake()
        {
            instance = this;
        }
        
        void Update()
        {
            // Both gates apply: with an interval of 0.1, a request dequeued at t=5.00 holds the
            // next back until after t=5.10, and also until its own response has been handled.
            if (!processingRequest && requests.Count > 0 && Time.realtimeSinceStartup > nextRequestTime)
            {
                nextRequestTime = Time.realtimeSinceStartup + minimumRequestInterval;
                processingRequest = true;
                string method = requestMethods[0];
                requestMethods.RemoveAt(0);
                Request request = requests[0];
                requests.RemoveAt(0);
                _request(method, request);
            }

            // Checked every frame, so the warning repeats each frame while more than ten requests
            // wait.
            if (requests.Count > 10)
            {
                Debug.LogWarningFormat("There are currently {0} sellerel api requests queued. If this number continues to grow, sellerel is not able to process the requests faster than they are queueing up, and you should consider lowering the number of requests being made.", requests.Count);
            }
        }

        public static void SetSecureDomain(string domain)
        {
            instance.secureDomain = domain;
        }

        public static void SetUnsecureDomain(string domain)
        {
            instance.unsecureDomain = domain;
        }

        public static string GetSecureDomain()
        {
            return instance.secureDomain;
        }

        public static string GetUnsecureDomain()
        {
            return instance.unsecureDomain;
        }

        public static void SetUserSession(string userSession)
        {
            PlayerPrefs.SetString("user_session", userSession);
        }

        /// <summary>
        /// Returns an empty string when no session was stored, so requests then carry an empty
        /// user_session value.
        /// </summary>
        public static string GetUserSession()
        {
            if (PlayerPrefs.HasKey("user_session"))
            {
                return PlayerPrefs.GetString("user_session");
            }
            return string.Empty;
        }

        /// <summary>
        /// Wraps any success callback already on request: the server's "session" field is stored
        /// first, then the earlier callback runs. Setting onSuccess on the same Request after this
        /// call would replace the wrapper.
        /// </summary>
        public static void Login(string username, string password, int sessionDays = 1, Request request = null)
        {
            if (request == null)
            {
                request = new Request();
            }
            var oldOnSuccess = request.getOnSuccess();
            request.secure(true).endpoint("/users/login")
                .parameters(new Hashtable
                {
                    { "username", username },
                    { "password", password },
                    { "sessionDays", sessionDays }
                })
                .onSuccess((data) =>
                {
                    SetUserSession((string)data["session"]);
                    if (oldOnSuccess != null)
                    {
                        oldOnSuccess(data);
                    }
                });
            Post(request);
        }

        /// <summary>
        /// The session is cleared in onComplete, which runs after an error as well as after
        /// success, so a failed logout still forgets the local session.
        /// </summary>
        public static void Logout(Request request)
        {
            if (request == null)
            {
                request = new Request();
            }
            var oldOnComplete = request.getOnComplete();
            request.secure(true).endpoint("/users/logout")
                .onComplete(() =>
                {
                    SetUserSession(string.Empty);
                    if (oldOnComplete != null)
                    {
                        oldOnComplete();
                    }
                });
            Post(request);
        }

        /// <summary>
        /// Only enqueues; the request is sent on a later Update.
        /// </summary>
        public static void Post(Request request)
        {
            instance.requestMethods.Add("POST");
            instance.requests.Add(request);
        }

        public static void Get(Request request)
        {
            instance.requestMethods.Add("GET");
            instance.requests.Add(request);
        }

        /// <summary>
        /// Builds the URL as domain + "/sellerel/apis" + endpoint, e.g. domain D and endpoint
        /// "/users/login" give D/sellerel/apis/users/login. Rejections clear processingRequest
        /// themselves, because no coroutine will run to do it.
        /// </summary>
        void _request(string method, Request request)
        {
            if (request == null)
            {
                request = new Request();
            }
            string domain = request.getSecure() ? this.secureDomain : this.unsecureDomain;
            if (domain == null || domain.Length <= 0)
            {
                this.processingRequest = false;
                request.callOnErrorAndComplete("You must set the domain before attempting to use the api", 500);
                return;
            }
            domain += "/sellerel/apis";
            Hashtable parameters = request.getParameters();
            if (parameters == null)
            {
                parameters = new Hashtable();
            }
            domain += request.getEndpoint();
            UnityWebRequest req = null;
            switch (method.ToLower())
            {
                case "get":
                    // For GET the session joins the parameter table, which is the Request's own
                    // Hashtable when one was set, so the caller's table gains a user_session key.
                    parameters.Add("user_session", GetUserSession());
                    domain = domain + "?" + _hashtableToQueryString(parameters);
                    req = UnityWebRequest.Get(domain);
                    break;
                case "post":
                    // For POST the session goes in the URL query and the other parameters form the
                    // url-encoded body.
                    domain = domain + "?user_session=" + GetUserSession();
                    byte[] body;
                    if (parameters.Count > 0)
                    {
                        body = System.Text.Encoding.ASCII.GetBytes(_hashtableToQueryString(parameters));
                    } else
                    {
                        // With no parameters the body is a single space rather than empty.
                        body = System.Text.Encoding.ASCII.GetBytes(" ");
                    }
                    req = new UnityWebRequest(domain);
                    req.uploadHandler = new UploadHandlerRaw(body);
                    req.uploadHandler.contentType = "application/x-www-form-urlencoded";
                    req.downloadHandler = new DownloadHandlerBuffer();
                    req.method = "POST";
                    break;
                default:
                    this.processingRequest = false;
                    request.callOnErrorAndComplete(method + " is not a valid method", 500);
                    return;
            }
            StartCoroutine(handleRequest(req, request, method));
        }

        /// <summary>
        /// Clears processingRequest as soon as the send returns, so the next queued request can
        /// start on a later Update while this one is still being parsed. A JSON error flag of true
        /// goes to onError with the server's message and the HTTP status code.
        /// </summary>
        IEnumerator handleRequest(UnityWebRequest www, Request request, string method)
        {
            yield return www.Send();
            this.processingRequest = false;
            JsonData response;
            try
            {
                response = JsonMapper.ToObject(www.downloadHandler.text);
                if ((bool)response["error"])
                {
                    request.callOnErrorAndComplete((string)response["error_message"], www.responseCode);
                    yield break;
                }
            } catch(Exception e)
            {
                // Any exception from parsing the body or reading its error field lands here,
                // reported with the HTTP status code.
                request.callOnErrorAndComplete("Server responded with error: " + www.responseCode + " " + e.Message, www.responseCode);
                yield break;
            } finally
            {
                // Disposes the web request before the success callback runs; the parsed JsonData
                // no longer needs it.
                www.Dispose();
            }
            // Outside the try, so an exception in the caller's handler is not reported as a
            // server error after the success.
            request.callOnSuccessAndComplete(response);
        }

        /// <summary>
        /// Flattens a Hashtable into key=value pairs joined by '&amp;', with nested tables written
        /// as bracketed keys. For example {a:1, b:{c:"x y"}} gives "a=1&amp;b[c]=x%20y", in the
        /// Hashtable's enumeration order. Null values are sent as the literal text null. Values of
        /// any type other than the five listed and Hashtable are dropped silently.
        /// </summary>
        string _hashtableToQueryString(Hashtable hashtable, string pre = "")
        {
            string qs = string.Empty;
            string boolStringName = typeof(Boolean).Name;
            string stringStringName = typeof(String).Name;
            string intStringName = typeof(Int32).Name;
            string floatStringName = typeof(float).Name;
            string doubleStringName = typeof(double).Name;
            string hashtableStringName = typeof(Hashtable).Name;

            foreach (DictionaryEntry kvp in hashtable)
            {
                // Values are URL-encoded; keys are the callers' own names.
                string k = (pre.Length > 0) ? pre + "[" + kvp.Key.ToString() + "]" : kvp.Key.ToString();
                if (kvp.Value == null)
                {
                    qs += k + "=null&";
                    continue;
                }
                // Matches on the simple type name, so a subclass of Hashtable has a different name
                // and is dropped.
                string type = kvp.Value.GetType().Name;
                if (type == boolStringName || type == stringStringName || type == intStringName || type == floatStringName || type == doubleStringName)
                {
                    qs += k + "=" + Uri.EscapeDataString(kvp.Value.ToString()) + "&";
                    continue;
                }
                if (type == hashtableStringName)
                {
                    qs += _hashtableToQueryString((Hashtable)kvp.Value, k) + "&";
                    continue;
                }
            }

            // Removes the trailing '&' added after the last pair.
            return qs.Substring(0, qs.Length - 1);
        }
    }
}

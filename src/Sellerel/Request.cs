/*
 * Holds one API call's endpoint, parameters, secure flag and callbacks. They are set through
 * chained methods that each return the same instance and are read back by Api when it builds and
 * finishes the call. Each setter replaces the earlier value, which is why Login and Logout read
 * the old callback before installing a wrapper. The two call methods are how Api ends a request:
 * the error or success callback first, then onComplete.
 */
using System;
using System.Collections;
using UnityEngine;
using LitJson;

namespace Sellerel
{
    public class Request
    {
        private string _endpoint;
        private Hashtable _parameters;
        private Action<JsonData> _onSuccess;
        private Action _onComplete;
        private Action<string, long> _onError;
        /// <summary>
        /// Defaults to true, so Api uses secureDomain unless secure(false) is called.
        /// </summary>
        private bool _secure = true;

        public Request()
        {

        }

        public Request secure(bool secure = true)
        {
            this._secure = secure;
            return this;
        }

        public Request endpoint(string endpoint)
        {
            this._endpoint = endpoint;
            return this;
        }

        public Request parameters(Hashtable parameters)
        {
            this._parameters = parameters;
            return this;
        }
        
        public Request onSuccess(Action<JsonData> onSuccess)
        {
            this._onSuccess = onSuccess;
            return this;
        }

        public Request onComplete(Action onComplete)
        {
            this._onComplete = onComplete;
            return this;
        }

        public Request onError(Action<string, long> onError)
        {
            this._onError = onError;
            return this;
        }

        /// <summary>
        /// Adapts a message-only handler by dropping the status code; it shares the field with the
        /// two-argument form, so whichever is set last wins.
        /// </summary>
        public Request onError(Action<string> onError)
        {
            this._onError = (error, code) => {
                onError(error);
            };
            return this;
        }

        public string getEndpoint()
        {
            return this._endpoint;
        }

        public Hashtable getParameters()
        {
            return this._parameters;
        }
        
        public Action<JsonData> getOnSuccess()
        {
            return this._onSuccess;
        }

        public Action getOnComplete()
        {
            return this._onComplete;
        }

        public Action<string, long> getOnError()
        {
            return this._onError;
        }

        /// <summary>
        /// Without an error handler the failure is logged with endpoint, code and message;
        /// onComplete runs in both cases, after the error.
        /// </summary>
        public void callOnErrorAndComplete(string error, long code)
        {
            if (this._onError != null)
            {
                this._onError(error, code);
            } else
            {
                Debug.LogErrorFormat("ERROR: {0}: {1} {2}", this._endpoint, code, error);
            }
            if (this._onComplete != null)
            {
                this._onComplete();
            }
        }

        /// <summary>
        /// With no success handler only onComplete runs.
        /// </summary>
        public void callOnSuccessAndComplete(JsonData data)
        {
            if (this._onSuccess != null)
            {
                this._onSuccess(data);
            }
            if (this._onComplete != null)
            {
                this._onComplete();
            }
        }

        public bool getSecure()
        {
            return this._secure;
        }
    }
}

/*
 * Wraps a RestSharp client for a REST API where each model type's route is its dash-cased type
 * name, optionally followed by an action or id. The first client built with a URL becomes the
 * static main instance, and any client without its own RestClient borrows that one, so the
 * access-token header that Login adds reaches every client sharing it. Query, Get, Save and Delete
 * build their requests through PrepareRequest and run them through Execute, which throws when a
 * response fails.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using MachineManager.Helpers;
using RestSharp;

namespace MachineManager.RestWrapper
{
    public class Client
    {
        #region Main Instance Handling
        private static Client _mainInstance { get; set; }
        public static Client MainInstance
        {
            get
            {
                // Throws until a client has been built with a URL, since only that constructor
                // assigns the backing field.
                if (_mainInstance == null)
                {
                    throw new Exception("Main Instance not set!");
                }
                else
                    return _mainInstance;
            }
            set => _mainInstance = value;
        }
        #endregion

        #region Properties
        private string apiUrl { get; set; }
        private RestClient _restClient { get; set; }
        private RestClient restClient
        {
            // A client made with the parameterless constructor has no RestClient, so it uses the
            // main instance's, and throws if no main instance exists yet.
            get => (_restClient == null) ? MainInstance._restClient : _restClient;
            set => _restClient = value;
        }
        #endregion

        #region Constructors
        public Client() { }
        public Client(string apiUrl)
        {
            this.apiUrl = apiUrl;
            this.restClient = new RestClient(apiUrl);
            // Only the first URL-based client becomes main; later ones keep their own RestClient
            // and do not replace it.
            if (_mainInstance == null) { _mainInstance = this; }
        }
        #endregion

        #region Methods

        public async Task<bool> Login(string username, string password)
        {
            IRestRequest request = new RestRequest("users/login", Method.POST);
            request.AddParameter("name", username);
            request.AddParameter("password", password);

            CancellationTokenSource cts = new CancellationTokenSource();
            IRestResponse response = await restClient.ExecuteTaskAsync(request, cts.Token);
            Console.WriteLine("Login request complete, status: {0}", response.StatusCode);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                // The raw response body is the header value. As a default parameter it goes out on
                // every later request from this RestClient, including requests from clients that
                // borrow it.
                restClient.AddDefaultParameter("access-token", response.Content, ParameterType.HttpHeader);
                return true;
            }
            return false;
        }

        public async Task<ObservableCollection<T>> Query<T>()
        {
            ObservableCollection<T> collection = new ObservableCollection<T>();

            // The request goes to the dash-cased name of T followed by "/index".
            foreach (T item in await this.ExecuteList<T>(action: "index"))
            {
                collection.Add(item);
            }

            return collection;
        }

        public async Task<ObservableCollection<T>> Query<T>(ObservableCollection<T> collection, bool clear = false, bool showArchived = false)
        {
            RestRequest request = PrepareRequest<T>("index");
            // Archived rows are left out unless asked for.
            if (showArchived) { request.AddQueryParameter("show_archived", "1"); }
            // Execute throws on a failed response, so the collection is left untouched in that
            // case.
            List<T> result = await this.Execute<List<T>>(request);

            // Clearing happens only after a successful fetch, so a failed call never empties the
            // caller's collection.
            if (clear) { collection.Clear(); }

            foreach (T item in result)
            {
                collection.Add(item);
            }

            return collection;
        }

        public async Task<T> Get<T>(int id)
        {
            // The id becomes the action, so id 5 requests the dash-cased name of T followed by
            // "/5".
            return await this.Action<T>(action: id.ToString());
        }

        public async Task<T> Action<T>(string action)
        {
            return await this.Execute<T>(action);
        }

        public async Task<bool> Delete<T>(T obj)
        {
            PropertyInfo prop = null;
            try
            {
                // GetProperty returns null when no "id" property exists, which later yields id 0.
                // The catch handles reflection errors such as an ambiguous match.
                prop = obj.GetType().GetProperty("id");
            }
            catch (Exception e)
            {
                Log.WL("Exception while accessing property 'id': {0}", e.Message);
            }

            // The property value is unboxed to int, so an "id" of another type throws here,
            // outside any try.
            int id = (prop != null) ? (int)prop.GetValue(obj) : 0;
            if (id < 1)
            {
                Log.ER("Cannot delete object, ID not set! ({0})", id);
                return false;
            }

            try
            {
                // Any failure, including a non-success status thrown by Execute, is reported as
                // false rather than rethrown.
                await this.Execute<T>(id.ToString(), Method.DELETE);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        public async Task<T> Save<T>(T obj)
        {
            PropertyInfo prop = null;
            try
            {
                prop = obj.GetType().GetProperty("id");
            }
            catch (Exception e)
            {
                Log.WL("Exception while accessing property 'id': {0}", e.Message);
            }

            int id = (prop != null) ? (int)prop.GetValue(obj) : 0;
            // An id of 7 gives PUT to the name of T followed by "/7". An id of 0 or less gives
            // POST to the bare name, because PrepareRequest appends nothing for an empty action.
            Method method = (id > 0) ? Method.PUT : Method.POST;
            string action = (id > 0) ? id.ToString() : string.Empty;

            return await this.Execute(action, obj, method);
        }

        public async Task<T> Execute<T>(string action, Method method = Method.GET)
        {
            RestRequest request = PrepareRequest<T>(action, method);
            return await this.Execute<T>(request);
        }

        public async Task<List<T>> ExecuteList<T>(string action, Method method = Method.GET)
        {
            RestRequest request = PrepareRequest<T>(action, method);
            return await this.Execute<List<T>>(request);
        }

        public async Task<T> Execute<T>(string action, T Data, Method method = Method.POST)
        {
            RestRequest request = PrepareRequest<T>(action, method);
            request.AddJsonBody(Data);
            return await this.Execute<T>(request);
        }

        public async Task<T> Execute<T>(RestRequest request)
        {
            // The response body is deserialized into T. A non-success status does not throw here;
            // the check below handles it.
            IRestResponse<T> response = await restClient.ExecuteTaskAsync<T>(request);

            if (response.IsSuccessful == false)
            {
                // The only failure let through is a 204 No Content answer to a DELETE. Every other
                // unsuccessful response throws with its URI, status and body.
                if (response.StatusCode != HttpStatusCode.NoContent || request.Method != Method.DELETE)
                {
                    throw new Exception(string.Format("Request to '{0}' returned status code '{1}'. Content: '{2}'", response.ResponseUri, response.StatusCode, response.Content));
                }
            }

            Log.WriteLine("Execute on '{0}' ({1}) complete", response.ResponseUri, request.Method);

            // Data can be the default value of T when the body is empty, for example after a
            // tolerated DELETE.
            return response.Data;
        }

        public RestRequest PrepareRequest<T>(string action, Method method = Method.GET)
        {
            string ctrl = typeof(T).Name.ToDashCase();
            // An empty action leaves the route as just the type's name.
            if (action != string.Empty)
            {
                ctrl += "/" + action;
            }
            RestRequest request = new RestRequest(ctrl)
            {
                Method = method
            };
            Log.WL("API.Controller.Request: '{0}' ('{1}')", ctrl, method);

            return request;
        }
        #endregion
    }
}

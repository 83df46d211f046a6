/*
 * Wraps a GraphQL HTTP client to send queries and mutations and to open websocket subscriptions,
 * with authorization set through SetCognitoHeader or SetApiKeyHeader; these also rebuild the
 * realtime websocket URI when a realtime id was given. Queries either go straight to the client,
 * with an optional in-memory cache, or run through the supplied resilience policy when a feature
 * flag allows it. Every response passes through ProcessErrors, which turns GraphQL errors or
 * missing data into ApiException; the caller then gets that rethrown with the request text, or
 * gets null after logging, depending on throwOnError. Mutations record their serialized result so
 * that a matching subscription message arriving within five seconds is dropped as an echo.
 * Subscriptions are stored by query text so they can be disposed singly, all together, or on
 * Dispose.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Http;
using System.Reactive.Linq;
using System.Text;
using System.Threading.Tasks;
using Entities.Helper;
using GraphQL;
using GraphQL.Client.Http;
using GraphQL.Client.Serializer.Newtonsoft;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;

namespace GarmeDor
{
    public class AppSyncClient : IDisposable
    {
        /// <summary>
        /// Headers set on this client's HttpClient apply to every later query and mutation.
        /// </summary>
        protected readonly GraphQLHttpClient graphQLclient;
        private const int DEFAULT_TIMEOUT_SEC = 30;
        /// <summary>
        /// Maps the serialized first non-null field of a mutation result to its Unix time in
        /// seconds; an entry is removed only when a subscription message with the same
        /// serialization arrives.
        /// </summary>
        private readonly ConcurrentDictionary<string, long> _mutationResponses;
        /// <summary>
        /// Keyed by the subscription query text, so subscribing twice with the same query replaces
        /// the stored handle.
        /// </summary>
        private readonly ConcurrentDictionary<string, IDisposable> _subscriptions;
        /// <summary>
        /// Used only on the direct query path; nothing here removes entries, and cacheTtl has no
        /// effect on them.
        /// </summary>
        private readonly ConcurrentDictionary<string, object> _queryCache;
        private readonly ILogger _logger;
        private readonly string _realtimeApiId;
        /// <summary>
        /// Holds the host and credential object last passed to ConfigRealTimeAuth; each
        /// subscription start payload reads it.
        /// </summary>
        private object _realtimeAuth;
        private readonly ResiliencePolicy _policy;

        /// <summary>
        /// When true, mutation results are not recorded and subscription messages are never
        /// filtered as echoes.
        /// </summary>
        public bool ProcessSubscriptionsFromSelf { get; set; }

        public AppSyncClient(ILogger logger, string endPoint, string realtimeApiId = null, ResiliencePolicy policy = null)
        {
            var jsonSerializer = new NewtonsoftJsonSerializer();
            // Null properties in request variables are left out of the serialized JSON.
            jsonSerializer.JsonSerializerSettings.NullValueHandling = NullValueHandling.Ignore;

            var graphQLOptions = new GraphQLHttpClientOptions { EndPoint = new Uri(endPoint) };

            // Throws InvalidOperationException if the handler in the options is not an
            // HttpClientHandler.
            ApplyWorkAroundForIllegalByteSequenceError(graphQLOptions);

            graphQLclient = new GraphQLHttpClient(graphQLOptions, jsonSerializer);
            // This whole-request limit applies alongside any per-call timeout passed to
            // SendQueryAsync or SendMutationAsync.
            graphQLclient.HttpClient.Timeout = TimeSpan.FromSeconds(DEFAULT_TIMEOUT_SEC);

            _mutationResponses = new ConcurrentDictionary<string, long>();
            _subscriptions = new ConcurrentDictionary<string, IDisposable>();
            _queryCache = new ConcurrentDictionary<string, object>();
            _logger = logger;
            _realtimeApiId = realtimeApiId;
            _policy = policy;
        }

        /// <summary>
        /// Casting null to ResiliencePolicy makes the call bind to the four-parameter constructor
        /// instead of this one.
        /// </summary>
        public AppSyncClient(ILogger logger, string endPoint, string realtimeApiId = null)
            : this(logger, endPoint, realtimeApiId, (ResiliencePolicy)null)
        {
        }

        private static void ApplyWorkAroundForIllegalByteSequenceError(GraphQLHttpClientOptions options)
        {
            if ((options.HttpMessageHandler as HttpClientHandler) is { } httpClientHandler)
                httpClientHandler.UseCookies = false;
            else
                throw new System.InvalidOperationException("options.HttpMessageHandler is not of type HttpClientHandler, check GraphQLHttpClientOptions for the default value.");
        }

        /// <summary>
        /// Removing before adding makes repeated calls replace the header; a null or empty token
        /// just clears it, but the realtime auth is still rebuilt with that empty value.
        /// </summary>
        public void SetCognitoHeader(string accessToken)
        {
            if (string.IsNullOrEmpty(accessToken))
            {
                graphQLclient.HttpClient.DefaultRequestHeaders.Remove("Authorization");
            }
            else
            {
                graphQLclient.HttpClient.DefaultRequestHeaders.Remove("Authorization");
                graphQLclient.HttpClient.DefaultRequestHeaders.Add("Authorization", accessToken);
            }

            if (!string.IsNullOrEmpty(_realtimeApiId))
            {
                // The anonymous property names become the JSON keys of the websocket auth header.
                ConfigRealTimeAuth(new
                {
                    host = $"{_realtimeApiId}.appsync-api.us-east-1.amazonaws.com",
                    Authorization = accessToken
                });
            }
        }

        /// <summary>
        /// Adds without removing first, so calling this again gives the header a second value.
        /// </summary>
        protected void SetApiKeyHeader(string apiKey)
        {
            graphQLclient.HttpClient.DefaultRequestHeaders.Add("x-api-key", apiKey);
            if (!string.IsNullOrEmpty(_realtimeApiId))
            {
                // C# identifiers cannot contain a hyphen, so the key is written as x_api_key and
                // renamed in ConfigRealTimeAuth.
                ConfigRealTimeAuth(new
                {
                    host = $"{_realtimeApiId}.appsync-api.us-east-1.amazonaws.com",
                    x_api_key = apiKey
                });
            }
        }

        protected async Task<GraphQLResponse<T>> Query<T>(string query, object variables = null, TimeSpan? timeout = null, bool useCache = false, bool throwOnError = false, TimeSpan? cacheTtl = null)
        {
            // The feature flag can force throwing even when the caller passed false.
            throwOnError = throwOnError || FeatureFlags.EntitiesResilience.AlwaysThrowFromAppsync;
            
            var request = new GraphQLRequest { Query = query };

            if (variables != null)
                request.Variables = variables;

            // The policy path ignores useCache; any caching there is up to the policy, keyed by
            // GetRequestKey and evicted through RemoveCacheEntry.
            if (FeatureFlags.EntitiesResilience.UseAppsyncLevelPolicies && _policy != null)
            {
                return await Query<T>(request, timeout, throwOnError, cacheTtl);
            }

            try
            {
                string cacheKey = null;
                if (useCache)
                {
                    // Example: query "query { a }" with variables { id = 1 } gives the key
                    // query{a}{"id":1}; spaces inside variable values are stripped as well.
                    cacheKey = GetRequestKey(query, variables);
                    if (_queryCache.ContainsKey(cacheKey))
                        return (GraphQLResponse<T>)_queryCache[cacheKey];
                }

                var res = await graphQLclient.SendQueryAsync<T>(request, timeout);
                // Runs before caching, so responses carrying errors or lacking data are never
                // stored.
                ProcessErrors(res);

                if (cacheKey != null)
                    _queryCache[cacheKey] = res;

                return res;
            }
            catch (ApiException e)
            {
                if (throwOnError)
                    throw new ApiException(e.Result, FailedQueryMessage(request), e);

                _logger.Error(e, FailedQueryMessage(request));
                return null;
            }
            catch (Exception e)
            {
                if (throwOnError)
                    throw new Exception(FailedQueryMessage(request), e);

                _logger.Error(e, FailedQueryMessage(request));
                return null;
            }
        }

        /// <summary>
        /// Policy-driven variant; ExecuteAndCaptureAsync captures failures instead of throwing, and
        /// the outcome is checked afterwards.
        /// </summary>
        private async Task<GraphQLResponse<T>> Query<T>(GraphQLRequest request, TimeSpan? timeout = null, bool throwOnError = false, TimeSpan? cacheTtl = null)
        {
            // The operation key is the same request key that RemoveCacheEntry callers pass.
            var context = new Polly.Context(GetRequestKey(request));
            if (cacheTtl is { } ttl)
                context[Polly.Caching.ContextualTtl.TimeSpanKey] = ttl;

            Stopwatch stopwatch = null;
            if (FeatureFlags.EntitiesResilience.LogRequestTimes)
                stopwatch = Stopwatch.StartNew();
            
            var res = await _policy.AsyncPolicy.ExecuteAndCaptureAsync(_ => graphQLclient.SendQueryAsync<T>(request, timeout), context);

            if (FeatureFlags.EntitiesResilience.LogRequestTimes)
                _logger.Debug($"Executed {request.Query.Substring(0, Math.Min(request.Query.Length, 80))}. " + 
                              $"Time spent: {stopwatch.ElapsedMilliseconds} ms"
                    );

            // Transport failures are rethrown as a plain Exception, even when throwOnError is set
            // and the final exception was an ApiException.
            if (res.Outcome != Polly.OutcomeType.Successful)
            {
                if (throwOnError)
                    throw new Exception(FailedQueryMessage(request), res.FinalException);

                _logger.Error(res.FinalException, FailedQueryMessage(request));
                return null;
            }

            try
            {
                // GraphQL errors are checked only after the policy has finished, so the policy
                // sees a response with errors as a successful outcome.
                ProcessErrors(res.Result);
            }
            catch (ApiException e)
            {
                if (throwOnError)
                    throw new ApiException(e.Result, FailedQueryMessage(request), e);

                _logger.Error(e, FailedQueryMessage(request));
                return null;
            }

            return res.Result;
        }

        /// <summary>
        /// Unlike Query, mutations bypass both the policy and the cache.
        /// </summary>
        protected async Task<GraphQLResponse<T>> Mutation<T>(string mutation, object variables = null, TimeSpan? timeout = null, bool throwOnError = false)
        {
            var request = new GraphQLRequest { Query = mutation };

            if (variables != null)
                request.Variables = variables;

            try
            {
                var res = await graphQLclient.SendMutationAsync<T>(request, timeout);
                ProcessErrors(res);
                // Records results only while at least one subscription exists, since only
                // subscription handlers consume them.
                if (!ProcessSubscriptionsFromSelf && _subscriptions.Count > 0)
                {
                    var response = GetResponse(res.Data);
                    if (!string.IsNullOrEmpty(response))
                    {
                        // Overwrites any earlier timestamp for the same serialized result.
                        _mutationResponses[response] = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                    }
                }
                return res;
            }
            catch (ApiException e)
            {
                if (throwOnError)
                    throw new ApiException(e.Result, FailedMutationMessage(request), e);

                _logger.Error(e, FailedMutationMessage(request));
                return null;
            }
            catch (Exception e)
            {
                if (throwOnError)
                    throw new Exception(FailedMutationMessage(request), e);

                _logger.Error(e, FailedMutationMessage(request));
                return null;
            }
        }

        protected async Task<bool> Subscribe<T>(string query, Action<GraphQLResponse<T>> onMessage, bool forceBroadcast = false)
        {
            var request = new GraphQLRequest { Query = query };
            // The task completes only when the stream ends, fails, or delivers an error payload,
            // so awaiting Subscribe lasts as long as the subscription.
            var tcs = new TaskCompletionSource<bool>();

            try
            {
                var subscription = graphQLclient
                    .CreateSubscriptionStream<T>(request,
                        exception => {
                            tcs.TrySetException(exception);
                        },
                        () => {
                            tcs.TrySetResult(true);
                        })
                    .Subscribe(next => {
                        // A message with errors is logged and ends the await with false, but the
                        // subscription stays in _subscriptions until it is unsubscribed.
                        if ((next.Errors?.Length ?? 0) == 0)
                        {
                            // Echo suppression is skipped when forceBroadcast is set or when no
                            // mutation results are pending.
                            if (!ProcessSubscriptionsFromSelf && _mutationResponses.Count > 0 && !forceBroadcast)
                            {
                                var response = GetResponse(next.Data);

                                if (!string.IsNullOrEmpty(response) && _mutationResponses.ContainsKey(response))
                                {
                                    long timestamp = _mutationResponses[response];
                                    _mutationResponses.TryRemove(response, out _);
                                    // Example: a result recorded at second 1000 and seen again at
                                    // 1004 gives 4 < 5 and is dropped; at 1005 it is delivered.
                                    // Either way the entry has already been removed.
                                    if (DateTimeOffset.UtcNow.ToUnixTimeSeconds() - timestamp < 5)
                                        return;
                                }
                            }

                            onMessage(next);
                        }
                        else
                        {
                            _logger.Error("Error on subscriptionStream for query: '{query}' with error(s): {@errors}", query, next.Errors);
                            tcs.TrySetResult(false);
                        }
                    },
                    exception => {
                        // Known exceptions are logged at Debug level and all others at Error
                        // level; both end the await by faulting the task.
                        if (ExceptionHelper.IsKnownException(exception))
                            _logger.Debug(exception, "Error on subscriptionStream for query: '{query}'", query);
                        else
                            _logger.Error(exception, "Error on subscriptionStream for query: '{query}'", query);

                        tcs.TrySetException(exception);
                    },
                    () => {
                        tcs.TrySetResult(true);
                    }
                );

                // Stored before awaiting, so Unsubscribe can reach the handle while Subscribe is
                // still pending.
                _subscriptions[query] = subscription;

                return await tcs.Task;
            }
            catch (Exception e)
            {
                // Stream errors surfaced through tcs are also wrapped here, because the await sits
                // inside this try.
                throw new Exception($"Failed to create subscription for query: '{query}'", e);
            }
        }

        protected void Unsubscribe(string subscription)
        {
            // Names that are not stored are ignored.
            if (!_subscriptions.ContainsKey(subscription))
                return;

            _subscriptions[subscription].Dispose();
            _subscriptions.TryRemove(subscription, out _);
        }

        public void StopAllSubscriptions()
        {
            foreach (var subscription in _subscriptions)
            {
                try
                {
                    // Each failure is logged on its own, so the remaining subscriptions still get
                    // disposed before the clear.
                    subscription.Value.Dispose();
                }
                catch (Exception e)
                {
                    _logger.Warning(e, "Failed to dispose subscription '{subscription}'", subscription.Key);
                }
            }

            _subscriptions.Clear();
        }

        protected void RemoveCacheEntry(string requestKey)
        {
            // Does nothing when no policy was supplied.
            _policy?.RemoveCacheEntry(requestKey);
        }

        public void Dispose()
        {
            // Subscriptions are disposed first, while the GraphQL client they use still exists.
            StopAllSubscriptions();
            graphQLclient.Dispose();
        }

        private void ProcessErrors<T>(GraphQLResponse<T> res)
        {
            // Only the first error's message is inspected; the checks run in order and the first
            // match throws.
            if (res.Errors != null)
            {
                var errorMessage = res.Errors.Length > 0 ? res.Errors[0].Message : null;
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    // Matched as a prefix, while the codes below are matched anywhere in the
                    // message.
                    if (errorMessage.StartsWith("Not Authorized"))
                        throw new ApiException(ApiException.ApiResult.NOT_AUTHORIZED);

                    if (errorMessage.Contains("000.001"))
                        throw new ApiException(ApiException.ApiResult.INTERNAL_SERVER_ERROR);

                    if (errorMessage.Contains("300.001"))
                        throw new ApiException(ApiException.ApiResult.TEAM_NOT_FOUND);

                    if (errorMessage.Contains("300.002"))
                        throw new ApiException(ApiException.ApiResult.USER_NOT_FOUND);

                    if (errorMessage.Contains("300.003"))
                        throw new ApiException(ApiException.ApiResult.PROJECT_NOT_FOUND);

                    if (errorMessage.Contains("300.004"))
                        throw new ApiException(ApiException.ApiResult.SCENE_NOT_FOUND);

                    if (errorMessage.Contains("300.005"))
                        throw new ApiException(ApiException.ApiResult.ASSET_NOT_FOUND);

                    if (errorMessage.Contains("300.006"))
                        throw new ApiException(ApiException.ApiResult.COLLECTION_NOT_FOUND);

                    if (errorMessage.Contains("300.009"))
                        throw new ApiException(ApiException.ApiResult.INVOKE_DEVICE_FAILED_CONDITION);

                    if (errorMessage.Contains("300.015"))
                        throw new ApiException(ApiException.ApiResult.DEVICE_ACCESS_NOT_FOUND);

                    if (errorMessage.Contains("300.016"))
                        throw new ApiException(ApiException.ApiResult.DEVICE_NOT_FOUND_FOR_TEAM);
                }

                // Reached when no pattern matches or the message is empty; an empty Errors array
                // passes null as the message.
                throw new ApiException(ApiException.ApiResult.UNKNOWN_ERROR, errorMessage);
            }

            // A response with neither errors nor data is treated as unparseable.
            if (res.Data == null)
                throw new ApiException(ApiException.ApiResult.RESPONSE_PARSING_ERROR);
        }

        private void ConfigRealTimeAuth(object auth)
        {
            _realtimeAuth = auth;
            // Example: {"host":"id.appsync-api…","x_api_key":"k"} becomes {…,"x-api-key":"k"} and
            // is then Base64-encoded; the replacement applies to the whole JSON string, values
            // included.
            var authJson = JsonConvert.SerializeObject(auth, Formatting.None);
            authJson = authJson.Replace("x_api_key", "x-api-key");
            var authHeader = Convert.ToBase64String(Encoding.UTF8.GetBytes(authJson));

            var websocketEndpoint = $"wss://{_realtimeApiId}.appsync-realtime-api.us-east-1.amazonaws.com/graphql";
            var header = $"?header={authHeader}";
            var payload = "&payload=e30=";

            // The encoded auth and a fixed payload travel as query parameters of the websocket
            // URI.
            graphQLclient.Options.WebSocketEndPoint = new Uri(websocketEndpoint + header + payload);
            // Each later subscription start uses this callback to build its message.
            graphQLclient.Options.PreprocessSubscriptionStartPayload = PreprocessSubscriptionStartPayload;
        }

        private object PreprocessSubscriptionStartPayload(GraphQLHttpRequest request, GraphQLHttpClient client)
        {
            // The request is serialized into a string, and _realtimeAuth is read at the time of
            // each start, so later auth changes apply to subscriptions started afterwards.
            return new
            {
                data = client.JsonSerializer.SerializeToString(request),
                extensions = new { authorization = _realtimeAuth }
            };
        }

        /// <summary>
        /// Returns the compact JSON of the first non-null top-level property; for example, data of
        /// {"createX":{"id":"1"}} gives {"id":"1"}.
        /// </summary>
        private string GetResponse(object data)
        {
            try
            {
                var parentNode = (JObject) JObject.FromObject(data);
                foreach (var dataNode in parentNode)
                {
                    var value = dataNode.Value;
                    if (value != null && value.Type != JTokenType.Null)
                        return value.ToString(Formatting.None, new JsonConverter[] { });
                }
            }
            catch
            {
                // ignored
            }

            return null;
        }

        /// <summary>
        /// Queries that differ only in spaces map to the same key; tabs and newlines are kept.
        /// </summary>
        protected string GetRequestKey(string query, object variables = null)
        {
            var variablesComponent = "";
            if (variables != null)
                variablesComponent = JsonConvert.SerializeObject(variables);
            
            return (query + variablesComponent).Replace(" ", "");
        }

        /// <summary>
        /// Lets the policy path and RemoveCacheEntry callers build the same key that the string
        /// overload produces.
        /// </summary>
        protected string GetRequestKey(GraphQLRequest request)
        {
            return GetRequestKey(request.Query, request.Variables);
        }

        private string FailedQueryMessage(GraphQLRequest request)
        {
            return $"Failed to execute query: {request.Query}";
        }

        private string FailedMutationMessage(GraphQLRequest request)
        {
            return $"Failed to execute mutation: {request.Query}";
        }
    }
}

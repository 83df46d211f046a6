// Stand-in for GraphQL.Client's HTTP client (NuGet GraphQL.Client, namespace GraphQL.Client.Http). Queries and mutations
// are POSTed as JSON to the endpoint and the response's data and errors are read back. Subscriptions are served by the
// backend stand-in over the same endpoint as a stream of server-sent events (one "data:" line per message), started with
// the payload PreprocessSubscriptionStartPayload builds. The endpoint's host is resolved through BackendAddress.
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reactive.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using GraphQL.Client.Abstractions.Websocket;
using Stubs.Servers;

namespace GraphQL.Client.Http
{
    public class GraphQLHttpRequest : GraphQLRequest
    {
        public GraphQLHttpRequest(GraphQLRequest request)
        {
            Query = request.Query;
            Variables = request.Variables;
        }
    }

    public class GraphQLHttpClientOptions
    {
        public Uri EndPoint { get; set; }
        public Uri WebSocketEndPoint { get; set; }
        public HttpMessageHandler HttpMessageHandler { get; set; } = new HttpClientHandler();
        public Func<GraphQLHttpRequest, GraphQLHttpClient, object> PreprocessSubscriptionStartPayload { get; set; }
    }

    public class GraphQLHttpClient : IDisposable
    {
        private const string JSON_MEDIA_TYPE = "application/json";
        private const string EVENT_STREAM_MEDIA_TYPE = "text/event-stream";

        public GraphQLHttpClientOptions Options { get; }
        public IGraphQLWebsocketJsonSerializer JsonSerializer { get; }
        public HttpClient HttpClient { get; }

        public GraphQLHttpClient(GraphQLHttpClientOptions options, IGraphQLWebsocketJsonSerializer serializer)
        {
            Options = options;
            JsonSerializer = serializer;
            HttpClient = new HttpClient(options.HttpMessageHandler);
        }

        public Task<GraphQLResponse<T>> SendQueryAsync<T>(GraphQLRequest request, TimeSpan? timeout = null)
            => SendAsync<T>(request, timeout);

        public Task<GraphQLResponse<T>> SendMutationAsync<T>(GraphQLRequest request, TimeSpan? timeout = null)
            => SendAsync<T>(request, timeout);

        /// <summary>
        /// A stream of the subscription's messages. Errors go to <paramref name="exceptionHandler"/> when given (else to the
        /// observer); <paramref name="onCompleted"/> runs when the stream ends, by the server or by disposing the subscription.
        /// </summary>
        public IObservable<GraphQLResponse<T>> CreateSubscriptionStream<T>(GraphQLRequest request, Action<Exception> exceptionHandler = null, Action onCompleted = null)
        {
            // Subscriptions run as a server-sent event stream over an HTTP POST to EndPoint, and
            // WebSocketEndPoint is never read; the real client runs subscriptions over a
            // websocket.
            return Observable.Create<GraphQLResponse<T>>(async (observer, token) =>
            {
                try
                {
                    object payload = Options.PreprocessSubscriptionStartPayload?.Invoke(new GraphQLHttpRequest(request), this) ?? request;
                    using var message = CreateMessage(JsonSerializer.Serialize(payload));
                    message.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue(EVENT_STREAM_MEDIA_TYPE));
                    using var response = await HttpClient.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, token);
                    response.EnsureSuccessStatusCode();

                    using var reader = new StreamReader(await response.Content.ReadAsStreamAsync(token));
                    string line;
                    while ((line = await reader.ReadLineAsync(token)) != null)
                    {
                        if (line.StartsWith("data:", StringComparison.Ordinal))
                            observer.OnNext(JsonSerializer.Deserialize<GraphQLResponse<T>>(line.Substring(5)));
                    }

                    observer.OnCompleted();
                    onCompleted?.Invoke();
                }
                catch (Exception) when (token.IsCancellationRequested)
                {
                    onCompleted?.Invoke();
                }
                catch (Exception e)
                {
                    if (exceptionHandler != null)
                        exceptionHandler(e);
                    else
                        observer.OnError(e);
                }
            });
        }

        public void Dispose()
        {
            HttpClient.Dispose();
        }

        private async Task<GraphQLResponse<T>> SendAsync<T>(GraphQLRequest request, TimeSpan? timeout)
        {
            using var cancellation = timeout.HasValue ? new CancellationTokenSource(timeout.Value) : new CancellationTokenSource();
            using var message = CreateMessage(JsonSerializer.SerializeToString(request));
            using var response = await HttpClient.SendAsync(message, cancellation.Token);
            var body = await response.Content.ReadAsStringAsync(cancellation.Token);
            // A 400 throws here too; the real client reads a 400 body as a GraphQL response and
            // throws GraphQLHttpRequestException only for other failing statuses.
            if (!response.IsSuccessStatusCode)
                throw new HttpRequestException($"The GraphQL server answered {(int)response.StatusCode}: {body}", null, response.StatusCode);

            return JsonSerializer.Deserialize<GraphQLResponse<T>>(body);
        }

        private HttpRequestMessage CreateMessage(string json)
        {
            // Placeholder hosts go through BackendAddress here; the real client posts to EndPoint
            // as given.
            return new HttpRequestMessage(HttpMethod.Post, BackendAddress.Resolve(Options.EndPoint))
            {
                Content = new StringContent(json, Encoding.UTF8, JSON_MEDIA_TYPE)
            };
        }
    }
}

// Stand-in for the Jalvorix backend: the AWS AppSync GraphQL APIs (public RMP API, and the APIs later issues add) as one
// GraphQL-over-HTTP server on 127.0.0.1. A POSTed operation is parsed (GraphQL-Parser), each root field goes to the handler
// registered under its name, and the answer is cut to the selected fields. Requests without an API key or access token are
// refused as AppSync does. Subscriptions are served as server-sent events on the same endpoint (also when started with
// AppSync's real-time start payload {data, extensions.authorization}); a mutation's result is sent to the subscriptions
// registered as triggered by it whose arguments match the result's fields, as AppSync's @aws_subscribe does.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using GraphQLParser;
using GraphQLParser.AST;
using GraphQLParser.Exceptions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Stubs.Servers
{
    public sealed class BackendServer : IDisposable
    {
        private static readonly TimeSpan KEEP_ALIVE_INTERVAL = TimeSpan.FromSeconds(1);

        private readonly object _lock = new object();
        private readonly HttpListener _listener = new HttpListener();
        private readonly CancellationTokenSource _stopping = new CancellationTokenSource();
        private readonly Dictionary<string, Func<FieldRequest, JToken>> _queries = new Dictionary<string, Func<FieldRequest, JToken>>();
        private readonly Dictionary<string, Func<FieldRequest, JToken>> _mutations = new Dictionary<string, Func<FieldRequest, JToken>>();
        private readonly Dictionary<string, string[]> _subscriptionTriggers = new Dictionary<string, string[]>();
        private readonly List<Subscriber> _subscribers = new List<Subscriber>();
        private readonly Dictionary<Type, IBackendOperations> _operations = new Dictionary<Type, IBackendOperations>();
        private readonly Dictionary<string, Func<string, JObject, JToken>> _routes = new Dictionary<string, Func<string, JObject, JToken>>();

        public int Port { get; }
        public Uri Url => new Uri($"http://127.0.0.1:{Port}/");

        public BackendServer(int port)
        {
            Port = port;
            var operationTypes = typeof(BackendServer).Assembly.GetTypes()
                .Where(t => typeof(IBackendOperations).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface);
            foreach (var type in operationTypes)
            {
                var operations = (IBackendOperations)Activator.CreateInstance(type);
                operations.Register(this);
                _operations[type] = operations;
            }
        }

        /// <summary>Starts listening on 127.0.0.1 and routes this process's backend requests here.</summary>
        public void Start()
        {
            _listener.Prefixes.Add(Url.ToString());
            _listener.Start();
            BackendAddress.Url = Url;
            _ = Task.Run(AcceptLoop);
        }

        public void Query(string field, Func<FieldRequest, JToken> handler) => _queries[field] = handler;

        public void Mutation(string field, Func<FieldRequest, JToken> handler) => _mutations[field] = handler;

        /// <summary>Serves POSTs whose path starts with <paramref name="pathPrefix"/> (a REST API beside GraphQL, e.g. search).</summary>
        public void Route(string pathPrefix, Func<string, JObject, JToken> handler) => _routes[pathPrefix] = handler;

        /// <summary>Declares a subscription field and the mutations whose results it receives.</summary>
        public void Subscription(string field, params string[] triggeringMutations) => _subscriptionTriggers[field] = triggeringMutations;

        /// <summary>The group of operations of type <typeparamref name="T"/> this server holds (to look at what it was sent).</summary>
        public T Operations<T>() where T : IBackendOperations => (T)_operations[typeof(T)];

        public int SubscriberCount(string field)
        {
            lock (_lock)
                return _subscribers.Count(s => s.Field == field && !s.Closed.Task.IsCompleted);
        }

        /// <summary>Runs a query or mutation in-process, as a caller holding <paramref name="authorization"/> would.</summary>
        public JObject Execute(string query, JObject variables = null, string authorization = "in-process")
        {
            var (operation, fields) = Parse(query);
            return ExecuteFields(operation, fields, variables, authorization, null);
        }

        public void Dispose()
        {
            _stopping.Cancel();
            lock (_lock)
            {
                foreach (var subscriber in _subscribers)
                    subscriber.Closed.TrySetResult(true);
            }

            if (_listener.IsListening)
                _listener.Close();
            if (BackendAddress.Url == Url)
                BackendAddress.Url = null;
        }

        private async Task AcceptLoop()
        {
            while (!_stopping.IsCancellationRequested)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception) when (_stopping.IsCancellationRequested)
                {
                    return;
                }

                _ = Task.Run(() => HandleAsync(context));
            }
        }

        private async Task HandleAsync(HttpListenerContext context)
        {
            var response = context.Response;
            try
            {
                if (context.Request.HttpMethod != "POST")
                {
                    response.StatusCode = (int)HttpStatusCode.MethodNotAllowed;
                    response.Close();
                    return;
                }

                string text;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    text = await reader.ReadToEndAsync();
                var body = JObject.Parse(text);

                var route = _routes.FirstOrDefault(r => context.Request.Url.AbsolutePath.StartsWith(r.Key, StringComparison.Ordinal));
                if (route.Value != null)
                {
                    Write(response, (JObject)route.Value(context.Request.Url.AbsolutePath, body));
                    return;
                }

                // Any non-empty key or token is accepted here without being checked; AppSync
                // verifies the API key or token itself.
                var authorization = context.Request.Headers["x-api-key"] ?? context.Request.Headers["Authorization"];
                if (body["data"]?.Type == JTokenType.String)
                {
                    // AppSync real-time start payload: the request as text, the caller's credentials in the extensions.
                    authorization ??= ReadAuthorization(body["extensions"]?["authorization"] as JObject);
                    body = JObject.Parse((string)body["data"]);
                }

                var api = context.Request.Url.Segments.Length > 2 ? context.Request.Url.Segments[1].TrimEnd('/') : null;
                var (operation, fields) = Parse((string)body["query"]);
                var variables = body["variables"] as JObject;

                // Subscriptions stay on this POST as a server-sent event stream; AppSync serves
                // them over a separate WebSocket endpoint with its own real-time protocol.
                if (operation == OperationType.Subscription)
                    await SubscribeAsync(response, fields.First(), variables, authorization);
                else
                    Write(response, ExecuteFields(operation, fields, variables, authorization, api));
            }
            catch (Exception e) when (e is JsonException || e is GraphQLParserException || e is BackendException)
            {
                response.StatusCode = (int)HttpStatusCode.BadRequest;
                Write(response, ErrorResponse(e.Message, null));
            }
            catch (Exception e)
            {
                response.StatusCode = (int)HttpStatusCode.InternalServerError;
                Write(response, ErrorResponse("000.001: internal server error: " + e.Message, null));
            }
        }

        private static (OperationType, List<GraphQLField>) Parse(string query)
        {
            if (string.IsNullOrWhiteSpace(query))
                throw new BackendException("Validation error", "the request has no query");

            var document = Parser.Parse(query);
            // Only the first operation is run and no operation name is read; AppSync picks the
            // operation by operationName. Fragment spreads and inline fragments are dropped,
            // because only plain fields are kept.
            var operation = document.Definitions.OfType<GraphQLOperationDefinition>().FirstOrDefault()
                ?? throw new BackendException("Validation error", "the request has no operation");

            return (operation.Operation, operation.SelectionSet.Selections.OfType<GraphQLField>().ToList());
        }

        private JObject ExecuteFields(OperationType operation, List<GraphQLField> fields, JObject variables, string authorization, string api)
        {
            var data = new JObject();
            var errors = new JArray();
            var handlers = operation == OperationType.Mutation ? _mutations : _queries;

            lock (_lock)
            {
                foreach (var field in fields)
                {
                    var name = field.Name.StringValue;
                    var key = field.Alias?.Name.StringValue ?? name;
                    try
                    {
                        // A missing credential fails each field on its own inside a normal
                        // response; AppSync refuses the whole request with HTTP 401 and an
                        // UnauthorizedException.
                        if (string.IsNullOrEmpty(authorization))
                            throw new BackendException("Not Authorized", $"to access {name} on type {operation}");
                        // An undefined field fails alone while the rest still run, and no schema
                        // is checked; AppSync validates the whole document first and runs none of
                        // it when that fails.
                        if (!handlers.TryGetValue(name, out var handler))
                            throw new BackendException("Validation error", $"field '{name}' is undefined on type {operation}");

                        var result = handler(new FieldRequest(name, ReadArguments(field, variables), authorization, api)) ?? JValue.CreateNull();
                        data[key] = Select(result, field.SelectionSet);
                        if (operation == OperationType.Mutation)
                            Publish(name, result);
                    }
                    catch (BackendException e)
                    {
                        data[key] = JValue.CreateNull();
                        // Errors carry only message and path; AppSync's errors also carry
                        // errorType and locations.
                        errors.Add(new JObject { ["message"] = e.Message, ["path"] = new JArray(key) });
                    }
                }
            }

            var response = new JObject { ["data"] = data };
            if (errors.Count > 0)
                response["errors"] = errors;
            return response;
        }

        private async Task SubscribeAsync(HttpListenerResponse response, GraphQLField field, JObject variables, string authorization)
        {
            var name = field.Name.StringValue;
            response.ContentType = "text/event-stream";
            response.SendChunked = true;
            var subscriber = new Subscriber(name, field.Alias?.Name.StringValue ?? name, ReadArguments(field, variables), field.SelectionSet, response);

            if (string.IsNullOrEmpty(authorization) || !_subscriptionTriggers.ContainsKey(name))
            {
                var message = string.IsNullOrEmpty(authorization)
                    ? $"Not Authorized: to access {name} on type Subscription"
                    : $"Validation error: field '{name}' is undefined on type Subscription";
                subscriber.Send(ErrorResponse(message, name));
                response.Close();
                return;
            }

            lock (_lock)
                _subscribers.Add(subscriber);

            subscriber.SendComment("subscribed");
            while (!subscriber.Closed.Task.IsCompleted)
            {
                await Task.WhenAny(subscriber.Closed.Task, Task.Delay(KEEP_ALIVE_INTERVAL));
                subscriber.SendComment("keep-alive");
            }

            lock (_lock)
                _subscribers.Remove(subscriber);
            try
            {
                response.Close();
            }
            catch (Exception)
            {
                // the caller has gone
            }
        }

        private void Publish(string mutation, JToken result)
        {
            foreach (var subscriber in _subscribers)
            {
                // Arguments are matched against the handler's full result, and subscribers can get
                // fields the mutation did not select; AppSync only passes on, and filters by,
                // fields in the mutation's own selection set.
                if (!_subscriptionTriggers[subscriber.Field].Contains(mutation) || !Matches(subscriber.Arguments, result))
                    continue;

                subscriber.Send(new JObject { ["data"] = new JObject { [subscriber.Key] = Select(result, subscriber.SelectionSet) } });
            }
        }

        /// <summary>A subscription's arguments filter on the same-named fields of the mutation's result.</summary>
        private static bool Matches(JObject arguments, JToken result)
        {
            return arguments.Properties().All(argument =>
                result is JObject resultObject && resultObject[argument.Name]?.ToString() == argument.Value.ToString());
        }

        /// <summary>The value cut to the fields the selection set asks for, under their aliases.</summary>
        private static JToken Select(JToken value, GraphQLSelectionSet selectionSet)
        {
            if (selectionSet == null)
                return value.DeepClone();
            if (value is JArray array)
                return new JArray(array.Select(item => Select(item, selectionSet)));
            if (value is not JObject source)
                return value.DeepClone();

            var selected = new JObject();
            foreach (var field in selectionSet.Selections.OfType<GraphQLField>())
            {
                var name = field.Name.StringValue;
                var key = field.Alias?.Name.StringValue ?? name;
                var fieldValue = source[name];
                selected[key] = fieldValue == null ? JValue.CreateNull() : Select(fieldValue, field.SelectionSet);
            }

            return selected;
        }

        private static JObject ReadArguments(GraphQLField field, JObject variables)
        {
            var arguments = new JObject();
            if (field.Arguments != null)
            {
                foreach (var argument in field.Arguments.Items)
                    arguments[argument.Name.StringValue] = ToJson(argument.Value, variables);
            }

            return arguments;
        }

        private static JToken ToJson(GraphQLValue value, JObject variables)
        {
            switch (value)
            {
                case GraphQLVariable variable:
                    // A variable that is not sent becomes null; default values declared in the
                    // operation are not applied, unlike a GraphQL server such as AppSync.
                    return variables?[variable.Name.StringValue]?.DeepClone() ?? JValue.CreateNull();
                case GraphQLStringValue text:
                    return new JValue(text.Value.ToString());
                case GraphQLIntValue integer:
                    return new JValue(long.Parse(integer.Value.ToString(), CultureInfo.InvariantCulture));
                case GraphQLFloatValue real:
                    return new JValue(double.Parse(real.Value.ToString(), CultureInfo.InvariantCulture));
                case GraphQLBooleanValue boolean:
                    return new JValue(boolean.BoolValue);
                case GraphQLEnumValue enumValue:
                    return new JValue(enumValue.Name.StringValue);
                case GraphQLListValue list:
                    return new JArray(list.Values?.Select(item => ToJson(item, variables)) ?? Enumerable.Empty<JToken>());
                case GraphQLObjectValue obj:
                    return new JObject(obj.Fields?.Select(f => new JProperty(f.Name.StringValue, ToJson(f.Value, variables))) ?? Enumerable.Empty<JProperty>());
                default:
                    return JValue.CreateNull();
            }
        }

        private static string ReadAuthorization(JObject authorization)
        {
            if (authorization == null)
                return null;

            return authorization.Properties()
                .Where(p => p.Name.Equals("x-api-key", StringComparison.OrdinalIgnoreCase)
                    || p.Name.Equals("x_api_key", StringComparison.OrdinalIgnoreCase)
                    || p.Name.Equals("authorization", StringComparison.OrdinalIgnoreCase))
                .Select(p => p.Value.ToString())
                .FirstOrDefault(v => !string.IsNullOrEmpty(v));
        }

        private static JObject ErrorResponse(string message, string path)
        {
            var error = new JObject { ["message"] = message };
            if (path != null)
                error["path"] = new JArray(path);
            return new JObject { ["data"] = JValue.CreateNull(), ["errors"] = new JArray(error) };
        }

        private static void Write(HttpListenerResponse response, JObject body)
        {
            var bytes = Encoding.UTF8.GetBytes(body.ToString(Formatting.None));
            response.ContentType = "application/json";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        private sealed class Subscriber
        {
            private readonly HttpListenerResponse _response;

            public string Field { get; }
            public string Key { get; }
            public JObject Arguments { get; }
            public GraphQLSelectionSet SelectionSet { get; }
            public TaskCompletionSource<bool> Closed { get; } = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

            public Subscriber(string field, string key, JObject arguments, GraphQLSelectionSet selectionSet, HttpListenerResponse response)
            {
                Field = field;
                Key = key;
                Arguments = arguments;
                SelectionSet = selectionSet;
                _response = response;
            }

            public void Send(JObject message) => WriteLine("data: " + message.ToString(Formatting.None));

            public void SendComment(string comment) => WriteLine(": " + comment);

            private void WriteLine(string line)
            {
                lock (this)
                {
                    if (Closed.Task.IsCompleted)
                        return;
                    try
                    {
                        var bytes = Encoding.UTF8.GetBytes(line + "\n\n");
                        _response.OutputStream.Write(bytes, 0, bytes.Length);
                        _response.OutputStream.Flush();
                    }
                    catch (Exception)
                    {
                        Closed.TrySetResult(true);
                    }
                }
            }
        }
    }
}

/*
 * Serves local HTTP commands for the open scene. The constructor starts the listener and a
 * background thread that loops in Listen. Listen takes one request at a time, sends it through
 * Handle and writes the result as a JSON answer. Handle checks, in order, the method and path, the
 * body, the key and the open scene, then queues the command on the main thread. Dispose closes the
 * listener, which ends the loop.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using EntityTypes.CommandApiTypes;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using StudioRuntimes.Managers;
using Logger = Entities.Abstractions.Helper.Logger;

namespace StudioRuntimes.CommandApi
{
    /// <summary>
    /// The Command API: HTTP on 127.0.0.1 at the given port, one POST per command (/calibrate, /recording/start,
    /// /recording/stop) with a JSON body of the command input's fields and "key". A request with the right key is handed
    /// to the open scene on the main thread; a wrong key, no open scene or an unknown command gets an error answer.
    /// </summary>
    public class CommandApiListener : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Func<string> _key;
        private readonly ISceneManager _sceneManager;
        private readonly ILogger _logger = Logger.GetLogger<CommandApiListener>();

        /// <param name="key">Reads the key a request must carry (the prefs' current one).</param>
        public CommandApiListener(int port, Func<string> key, ISceneManager sceneManager)
        {
            _key = key;
            _sceneManager = sceneManager;
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            _listener.Start();
            // As a background thread it does not keep the process alive at quit, and requests are
            // answered one after another on it.
            new Thread(Listen) { IsBackground = true, Name = nameof(CommandApiListener) }.Start();
        }

        private void Listen()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    // Closing the listener in Dispose makes GetContext throw one of these, so the
                    // thread ends here instead of looping.
                    return;
                }

                try
                {
                    var (status, message) = Handle(context.Request);
                    // A 200 answer is {"message": ...} and any other status is {"error": ...}; for
                    // example, a wrong key gives 401 with {"error":"wrong key"}.
                    var body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(status == HttpStatusCode.OK ? new { message } : (object)new { error = message }));
                    context.Response.StatusCode = (int)status;
                    context.Response.ContentType = "application/json";
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
                catch (Exception e)
                {
                    // A failure while answering, such as a client that went away, is logged and
                    // the connection aborted, but the loop goes on to the next request.
                    _logger.Warning(e, "Command API: no answer sent to {Url}", context.Request.Url);
                    context.Response.Abort();
                }
            }
        }

        private (HttpStatusCode, string) Handle(HttpListenerRequest request)
        {
            // Trimming both ends means "/recording/start/" matches "recording/start" too.
            string command = request.Url.AbsolutePath.Trim('/');
            if (request.HttpMethod != "POST" || (command != "calibrate" && command != "recording/start" && command != "recording/stop"))
                return (HttpStatusCode.NotFound, "no such command: POST /calibrate, /recording/start or /recording/stop");

            string body;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                body = reader.ReadToEnd();
            JObject json;
            try
            {
                json = JObject.Parse(body);
            }
            catch (JsonException)
            {
                return (HttpStatusCode.BadRequest, "the body is not a JSON object");
            }

            // The key is read again for each request, so a changed key applies at once. It is
            // checked before the scene, so a wrong key gets 401 even when no scene is open.
            if (json.Value<string>("key") != _key())
                return (HttpStatusCode.Unauthorized, "wrong key");
            if (!(_sceneManager.GetActiveIStudioScene() is StudioScene scene))
                return (HttpStatusCode.Conflict, "no scene is open");

            if (command == "calibrate")
            {
                // without a countdownDelay the settings' calibration countdown is used (-1)
                var input = new CommandAPICalibrationInput { countdownDelay = -1 };
                JsonConvert.PopulateObject(body, input);
                // The scene acts later, on the main thread, so a 200 answer means the command was
                // handed over, not that it finished.
                AsyncThread.RunOnMainThread(() => scene.ReceiveCalibrateCommand(input));
            }
            else
            {
                var input = json.ToObject<CommandAPIRecordingInput>();
                // The same recording input serves both commands; the flag is true for start and
                // false for stop.
                AsyncThread.RunOnMainThread(() => scene.ReceiveRecordingCommand(input, command == "recording/start"));
            }

            _logger.Information("Command API: {Command} handed to scene {SceneId}", command, scene.sceneId);
            return (HttpStatusCode.OK, command + " sent to the open scene");
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}

// Stand-in for the game's server (a plain stand-in in this process, on 127.0.0.1): its REST endpoints, an HttpListener
// on the address of GameConfig's endpoints, each endpoint under the path of its GameConfig *ApiEndpoint as the game's
// Swagger clients (src/.../Services/Rest/API/Api) call it, answering JSON of the REST models from the stored data:
//   POST session/session {type, version} -> GameSession {server, port, session} (this server's UNET address and a new id)
//   GET  town/town/{userId} -> TownData {blob: UTF-8 SavedInstance JSON} of the player or of a player whose town it can visit
//        (visits.json), 404 for an unknown player; POST town/town {blob} -> {} (replaces the player's town)
//   GET  friend/friends -> UserProfiles; GET friend/friends/requests -> FriendRequests;
//   POST friend/friends/accept|decline|remove|add {userId} -> {} (applied to the stored friend lists)
//   POST bot/bots/sarah {text} -> ChatMessage {text}: Sarah's answer
//   POST purchase/purchase/validate {productId...} -> PurchaseResponse {productId, result: 1}: never a valid purchase
//   POST social/facebook, social/push/register -> {}
//   GET  config -> the game configuration (GameConfigurationWrapper JSON, as the session carries it)
//   GET  version-check/{build}/{identifier} -> {status: 1} for the current build (NativeVersion), {status: 0} (update) else
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using DraroZo.Services.Client;
using DraroZo.Services.Rest.API.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace DraroZo.GameServer
{
    internal sealed class RestApi
    {
        // PurchaseResponse.Result: 0 is a valid purchase (StoreService finalizes it as paid), anything else refuses it.
        private const int PurchaseRefused = 1;

        // The version check's path: ForceUpdateService asks {address}/{build}/{identifier}.
        private const string VersionCheckPath = "/version-check";

        private readonly ServerData _data;
        private readonly string _unetAddress;
        private readonly int _unetPort;
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _session = EndpointPath(GameConfig.SessionApiEndpoint);
        private readonly string _town = EndpointPath(GameConfig.TownApiEndpoint);
        private readonly string _friend = EndpointPath(GameConfig.FriendApiEndpoint);
        private readonly string _bot = EndpointPath(GameConfig.BotApiEndpoint);
        private readonly string _purchase = EndpointPath(GameConfig.PurchaseApiEndpoint);
        private readonly string _social = EndpointPath(GameConfig.SocialApiEndpoint);
        private readonly string _config = EndpointPath(GameConfig.ConfigApiEndpoint);

        public RestApi(ServerData data, string unetAddress, int unetPort)
        {
            _data = data;
            _unetAddress = unetAddress;
            _unetPort = unetPort;
        }

        private static string EndpointPath(string endpoint) => new Uri(endpoint).AbsolutePath.TrimEnd('/');

        public void Start(string prefix)
        {
            _listener.Prefixes.Add(prefix);
            _listener.Start();
            Task.Run(ListenLoop);
        }

        public void Stop()
        {
            if (_listener.IsListening)
            {
                _listener.Stop();
            }
            _listener.Close();
        }

        private async Task ListenLoop()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    return;
                }
                catch (HttpListenerException)
                {
                    return;
                }
                _ = Task.Run(() => Serve(context));
            }
        }

        private void Serve(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string body;
            using (StreamReader reader = new StreamReader(request.InputStream, request.ContentEncoding ?? Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }
            int status = 200;
            string answer;
            try
            {
                lock (_data.Sync)
                {
                    answer = Answer(request.HttpMethod, request.Url.AbsolutePath.TrimEnd('/'), body);
                }
                if (answer == null)
                {
                    status = 404;
                    answer = "{\"message\":\"not found\"}";
                }
            }
            catch (Exception e)
            {
                status = 400;
                answer = JsonConvert.SerializeObject(new { message = e.Message });
            }
            Debug.Log("GameServer -- REST " + request.HttpMethod + " " + request.Url.AbsolutePath + " -> " + status);
            byte[] bytes = Encoding.UTF8.GetBytes(answer);
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        // The answer's JSON, or null when no endpoint has that method and path.
        private string Answer(string method, string path, string body)
        {
            bool post = method == "POST";
            if (post && path == _session + "/session")
            {
                GameSessionRequest req = Read<GameSessionRequest>(body);
                string id = Guid.NewGuid().ToString();
                _data.Sessions[id] = req.Type ?? string.Empty;
                return JsonConvert.SerializeObject(new GameSession(_unetAddress, _unetPort, id));
            }
            if (method == "GET" && path.StartsWith(_town + "/town/", StringComparison.Ordinal))
            {
                return GetTown(Uri.UnescapeDataString(path.Substring(_town.Length + "/town/".Length)));
            }
            if (post && path == _town + "/town")
            {
                TownData town = Read<TownData>(body);
                _data.Town = JObject.Parse(Encoding.UTF8.GetString(town.Blob));
                return "{}";
            }
            if (method == "GET" && path == _friend + "/friends")
            {
                return JsonConvert.SerializeObject(new UserProfiles(_data.Friends.ToList()));
            }
            if (method == "GET" && path == _friend + "/friends/requests")
            {
                return JsonConvert.SerializeObject(new FriendRequests(_data.IncomingRequests.ToList(), _data.OutgoingRequests.ToList()));
            }
            if (post && path.StartsWith(_friend + "/friends/", StringComparison.Ordinal))
            {
                return ChangeFriends(path.Substring(_friend.Length + "/friends/".Length), Read<UserId>(body)._UserId);
            }
            if (post && path == _bot + "/bots/sarah")
            {
                return JsonConvert.SerializeObject(new ChatMessage(SarahAnswers(Read<ChatMessage>(body).Text)));
            }
            if (post && path == _purchase + "/purchase/validate")
            {
                return JsonConvert.SerializeObject(new PurchaseResponse(Read<PurchaseReceipt>(body).ProductId, PurchaseRefused));
            }
            if (post && (path == _social + "/facebook" || path == _social + "/push/register"))
            {
                return "{}";
            }
            if (method == "GET" && path == _config)
            {
                return _data.Config.ToString(Formatting.None);
            }
            if (method == "GET" && path.StartsWith(VersionCheckPath + "/", StringComparison.Ordinal))
            {
                string build = path.Substring(VersionCheckPath.Length + 1).Split('/')[0];
                return JsonConvert.SerializeObject(new { status = build == NativeVersion.GetBuildNumber() ? 1 : 0 });
            }
            return null;
        }

        private static T Read<T>(string body) where T : class =>
            JsonConvert.DeserializeObject<T>(body) ?? throw new ArgumentException("missing body");

        // The town of the player with that id (FeaturedTownSelector writes '#' as '_'): the player's own or a visited player's;
        // 404 for an unknown player.
        private string GetTown(string userId)
        {
            bool Is(string tag) => userId == tag || userId == tag.Replace('#', '_');
            JObject town = Is(_data.OwnerTag) ? _data.Town
                : (JObject)_data.Visits.Values.FirstOrDefault(v => v["InstanceOwnerProfile"] is JObject owner && Is((string)owner["LanroraTag"]))?["TownData"];
            if (town == null)
            {
                return null;
            }
            byte[] blob = Encoding.UTF8.GetBytes(town.ToString(Formatting.None));
            return JsonConvert.SerializeObject(new TownData(blob));
        }

        private string ChangeFriends(string action, string userId)
        {
            UserProfile incoming = _data.IncomingRequests.FirstOrDefault(p => p.UserId == userId);
            switch (action)
            {
                case "accept":
                    if (incoming == null)
                    {
                        throw new ArgumentException("no friend request from " + userId);
                    }
                    _data.IncomingRequests.Remove(incoming);
                    _data.Friends.Add(incoming);
                    return "{}";
                case "decline":
                    _data.IncomingRequests.RemoveAll(p => p.UserId == userId);
                    _data.OutgoingRequests.RemoveAll(p => p.UserId == userId);
                    return "{}";
                case "remove":
                    _data.Friends.RemoveAll(p => p.UserId == userId);
                    return "{}";
                case "add":
                    if (_data.Friends.All(p => p.UserId != userId) && _data.OutgoingRequests.All(p => p.UserId != userId))
                    {
                        _data.OutgoingRequests.Add(new UserProfile(userId, userId));
                    }
                    return "{}";
                default:
                    return null;
            }
        }

        // Sarah, the helper bot of the chat: a short answer to what the player wrote.
        private static string SarahAnswers(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return "Did you want to tell me something?";
            }
            string[] words = text.ToLowerInvariant().Split(new[] { ' ', ',', '.', '!', '?' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Any(w => w == "hello" || w == "hi" || w == "hey"))
            {
                return "Hello! How is your town coming along?";
            }
            if (text.Contains("?"))
            {
                return "Good question! Ask around the town, someone will know.";
            }
            return "I see: \"" + text.Trim() + "\". Tell me more!";
        }
    }
}

// Stand-in for the platform's REST server: serves data/ over HttpListener on a loopback port.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Jose;

namespace PlatformServer
{
    public class Server : IDisposable
    {
        private const int RoleProject = 2;
        private const int RoleWhiteLabel = 6;
        // users/plan is a licence server that never grants a plan: always UserStatus.Unpaid.
        private const int StatusUnpaid = -2;
        private static readonly string[] AssetKeys = { "asset", "cubemap", "banner", "logo" };
        private static readonly JsonSerializerOptions Plain = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        private readonly string _dataDir;
        private readonly byte[] _secret;
        private readonly JsonArray _users, _projects, _targets, _assets, _datasheets, _maps;
        private readonly Dictionary<string, string> _projectTokens = new Dictionary<string, string>();
        private readonly (string Pattern, Func<Call, object> Run)[] _routes;
        private readonly object _gate = new object();
        private HttpListener _listener;

        public int Port { get; private set; }

        public string ApiUrl => $"http://127.0.0.1:{Port}/api";

        internal IEnumerable<(string Oid, string Name)> Projects => _projects.Select(p => (Str(p, "oid"), Str(p, "name")));

        public Server(string dataDir)
        {
            _dataDir = Path.GetFullPath(dataDir);
            _secret = Encoding.UTF8.GetBytes(Str(Load("server.json"), "secret"));
            _users = Load("users.json").AsArray();
            _projects = Load("projects.json").AsArray();
            _targets = Load("targets.json").AsArray();
            _assets = Load("assets.json").AsArray();
            _datasheets = Load("datasheets.json").AsArray();
            _maps = Load("maps.json").AsArray();
            foreach (var p in _projects)
            {
                _projectTokens[Str(p, "oid")] = Sign(new JsonObject { ["userId"] = (int)p["owner"], ["role"] = RoleProject, ["projectOid"] = Str(p, "oid") });
            }
            // A '*' is one path segment, passed to the handler in Call.Args.
            _routes = new (string, Func<Call, object>)[]
            {
                ("POST users/auth", Auth),
                ("GET users/profile", c => Profile(c.UserId)),
                ("GET users/plan", Plan),
                ("GET users/datasheets", c => new JsonArray(_datasheets.Where(d => SheetUses(c).Any(u => u.Oid == Str(d, "oid")) && (bool?)d["template"]?["global"] == true)
                    .Select(d => d.DeepClone()).ToArray())),
                ("GET projects", c => new JsonArray(VisibleProjects(c).Select(p => ProjectJson(p, c.Flag("withDatasheets"), c.Flag("withLaunchpads"))).ToArray())),
                ("GET projects/*/download", Download),
                ("GET projects/*/targets/otf", Otf),
                ("POST projects/*/search", Search),
                ("GET targets", c => new JsonArray(TargetsOf(VisibleProject(c, c.Query["projectOid"] ?? throw new ApiException(400, "projectOid is required")))
                    .Select(t => Resolve(t, c.Flag("withDatasheets"))).ToArray())),
                ("GET targets/*", c => Resolve(VisibleTarget(c, c.Args[0]), true)),
                ("GET targets/*/datasheet", c => Sheets(VisibleTarget(c, c.Args[0])["datasheets"])),
                ("GET targets/*/elements/*/datasheet", c => Sheets(FindElement(VisibleTarget(c, c.Args[0]), c.Args[1])["datasheets"])),
                ("PUT targets/*/elements/*", PutElement),
                ("DELETE targets/*/elements/*", DeleteElement),
                ("GET maps/*", c => VisibleProjectItem(c, Find(_maps, c.Args[0])).DeepClone()),
                ("GET datasheets", DatasheetRefs),
                ("GET datasheets/*", c => Find(_datasheets, c.Args[0]) is var sheet && SheetUses(c).Any(u => u.Oid == c.Args[0]) ? sheet.DeepClone()
                    : throw new ApiException(403, "Datasheet not accessible")),
                ("GET assets", c => new JsonArray(VisibleProjects(c).SelectMany(ProjectAssets).Distinct().Select(a => a.DeepClone()).ToArray())),
                ("GET assets/*/data", c => VisibleAsset(c, c.Args[0]).DeepClone()),
                // The asset downloader's file URLs: assets/{oid}/{filename} and assets/{oid}/converted/{file}.
                ("GET assets/*/(.+)", AssetFile),
            };
        }

        public void Start(int port = 0)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Port = port;
            _listener = new HttpListener();
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            _listener.Start();
            Task.Run(Listen);
        }

        public string ProjectToken(string projectOid) => _projectTokens.TryGetValue(projectOid, out var token) ? token : null;

        public void Dispose() => _listener?.Close();

        // Transport

        private async Task Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            Console.WriteLine($"{request.HttpMethod} {request.Url.AbsolutePath}");
            int code = 200;
            object result = null;
            string message = null;
            try
            {
                var body = request.HasEntityBody ? new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd() : null;
                lock (_gate)
                {
                    result = Dispatch(request.HttpMethod, request.Url.AbsolutePath, request.QueryString, body);
                }
            }
            catch (ApiException e)
            {
                code = e.Code;
                message = e.Message;
            }
            catch (Exception e)
            {
                code = 500;
                message = e.Message;
            }
            try
            {
                var binary = result as Binary;
                var envelope = new JsonObject
                {
                    ["code"] = code,
                    ["status"] = code < 400 ? "OK" : "ERROR",
                    ["data"] = result as JsonNode,
                    ["messages"] = message == null ? new JsonArray() : new JsonArray(message),
                };
                var bytes = binary?.Bytes ?? Encoding.UTF8.GetBytes(envelope.ToJsonString(Plain));
                response.ContentType = binary?.Type ?? "application/json";
                response.StatusCode = code;
                response.Headers["Date"] = DateTime.UtcNow.ToString("r");
                response.ContentLength64 = bytes.Length;
                response.OutputStream.Write(bytes, 0, bytes.Length);
                response.Close();
            }
            catch (Exception e)
            {
                Console.WriteLine($"  reply failed: {e.Message}");
            }
        }

        private object Dispatch(string method, string path, NameValueCollection query, string body)
        {
            var route = method + " " + (path.StartsWith("/api/") ? path.Substring(5).Trim('/') : "");
            foreach (var (pattern, run) in _routes)
            {
                var match = Regex.Match(route, "^" + pattern.Replace("*", "([^/]+)") + "$");
                if (match.Success)
                {
                    var call = new Call { Args = match.Groups.Cast<Group>().Skip(1).Select(g => g.Value).ToArray(), Query = query, Body = body };
                    if (pattern != "POST users/auth")
                    {
                        Authenticate(call, query["token"]);
                    }
                    return run(call);
                }
            }
            throw new ApiException(404, "Unknown route");
        }

        // Tokens and users

        private string Sign(JsonObject payload) => JWT.Encode(payload.ToJsonString(), _secret, JwsAlgorithm.HS256);

        private void Authenticate(Call call, string token)
        {
            if (string.IsNullOrEmpty(token))
            {
                throw new ApiException(401, "Missing token");
            }
            try
            {
                var payload = JsonNode.Parse(JWT.Decode(token, _secret, JwsAlgorithm.HS256));
                call.UserId = (int)payload["userId"];
                call.Role = (int)payload["role"];
                call.ProjectOid = (string)payload["projectOid"];
                if (call.Role == RoleWhiteLabel ? FindUser(call.UserId) != null : call.Role == RoleProject && _projectTokens.ContainsKey(call.ProjectOid ?? ""))
                {
                    return;
                }
            }
            catch (Exception)
            {
            }
            throw new ApiException(401, "Invalid token");
        }

        // A user token sees the user's projects, a project token only its project.
        private bool Visible(Call call, JsonNode project) =>
            call.Role == RoleWhiteLabel ? (int)project["owner"] == call.UserId : Str(project, "oid") == call.ProjectOid;

        private object Auth(Call call)
        {
            var body = ParseObject(call.Body);
            string email = Text(Field(body, "email")), password = Text(Field(body, "password"));
            if (email == null || password == null)
            {
                throw new ApiException(400, "Email and Password are required");
            }
            var user = _users.FirstOrDefault(u => string.Equals(Str(u, "email"), email, StringComparison.OrdinalIgnoreCase) && Str(u, "password") == password)
                ?? throw new ApiException(401, "Wrong e-mail or password");
            return new JsonObject { ["jwt"] = Sign(new JsonObject { ["userId"] = (int)user["userId"], ["role"] = RoleWhiteLabel }) };
        }

        private JsonNode FindUser(int userId) => _users.FirstOrDefault(u => (int)u["userId"] == userId);

        private static JsonObject Pick(JsonNode source, params string[] keys)
        {
            var result = new JsonObject();
            foreach (var key in keys)
            {
                result[key] = source[key]?.DeepClone();
            }
            return result;
        }

        private JsonObject Profile(int userId) =>
            Pick(FindUser(userId), "name", "surname", "email", "company", "activityType", "organizationSize", "language");

        private object Plan(Call call) => new JsonObject
        {
            ["user"] = Pick(FindUser(call.UserId), "oid", "name", "surname", "email", "language"),
            ["type"] = 0,
            ["status"] = StatusUnpaid,
            ["projectsCount"] = VisibleProjects(call).Count(),
            ["expires"] = null,
            ["enabledSdks"] = 0,
            ["disabledSdks"] = 0,
            ["availableSdks"] = 0,
            ["spacesEnabled"] = false,
        };

        // Projects and targets

        private IEnumerable<JsonNode> VisibleProjects(Call call) => _projects.Where(p => Visible(call, p));

        private JsonNode VisibleProject(Call call, string oid) =>
            Visible(call, Find(_projects, oid)) ? Find(_projects, oid) : throw new ApiException(403, "Project not accessible");

        // A target or map, checked through the project it names.
        private JsonNode VisibleProjectItem(Call call, JsonNode item)
        {
            VisibleProject(call, Str(item["project"], "oid"));
            return item;
        }

        private JsonNode VisibleTarget(Call call, string oid) => VisibleProjectItem(call, Find(_targets, oid));

        private IEnumerable<JsonNode> TargetsOf(JsonNode project) => _targets.Where(t => Str(t["project"], "oid") == Str(project, "oid"));

        private JsonNode ProjectJson(JsonNode project, bool withDatasheets, bool withLaunchpad)
        {
            var copy = (JsonObject)Resolve(project, withDatasheets);
            copy.Remove("owner");
            copy["token"] = _projectTokens[Str(project, "oid")];
            if (!withLaunchpad)
            {
                copy.Remove("launchPad");
            }
            return copy;
        }

        private object Search(Call call)
        {
            var project = VisibleProject(call, call.Args[0]);
            var code = Text(Field(ParseObject(call.Body), "qrcode")) ?? throw new ApiException(400, "qrcode is required");
            return new JsonArray(TargetsOf(project).Where(t => Str(t["qrScene"], "code") == code).Select(t => (JsonNode)Str(t, "oid")).ToArray());
        }

        private static JsonNode FindElement(JsonNode target, string oid) =>
            Items(target["elements"]).FirstOrDefault(e => Str(e, "oid") == oid) ?? throw new ApiException(404, $"Unknown element {oid}");

        private object PutElement(Call call)
        {
            var target = VisibleTarget(call, call.Args[0]);
            var element = ParseObject(call.Body);
            element["oid"] = call.Args[1];
            var elements = target["elements"] as JsonArray ?? (JsonArray)(target["elements"] = new JsonArray());
            int index = elements.ToList().FindIndex(e => Str(e, "oid") == call.Args[1]);
            if (index >= 0)
            {
                elements.RemoveAt(index);
            }
            elements.Insert(index >= 0 ? index : elements.Count, element);
            return Resolve(element, true);
        }

        private object DeleteElement(Call call)
        {
            var target = VisibleTarget(call, call.Args[0]);
            target["elements"].AsArray().Remove(FindElement(target, call.Args[1]));
            return JsonValue.Create(true);
        }

        private object Otf(Call call) => ProjectOtf(VisibleProject(call, call.Args[0])) is byte[] otf
            ? new Binary { Bytes = otf, Type = "application/otf" } : throw new ApiException(404, "Project has no otf");

        // The otf made from the project's marker pictures, or null without marker targets: "ZENOTF 2",
        // then per marker target "<targetOid> <signature>", each line ending in "\n".
        private byte[] ProjectOtf(JsonNode project)
        {
            var markers = TargetsOf(project).Where(t => (int?)t["type"] == 1 && Oid(t["marker"]?["asset"]) != null).ToList();
            if (markers.Count == 0)
            {
                return null;
            }
            var text = new StringBuilder("ZENOTF 2\n");
            foreach (var target in markers)
            {
                text.Append($"{Str(target, "oid")} {Signature(Find(_assets, Oid(target["marker"]["asset"])))}\n");
            }
            return Encoding.ASCII.GetBytes(text.ToString());
        }

        // A picture's 16x16 gray thumbnail by area averaging, rows top first, as 512 lowercase hex
        // digits: cell (x*16/width, y*16/height) holds the mean of 0.299R+0.587G+0.114B over its pixels.
        private string Signature(JsonNode asset)
        {
            var path = Path.Combine(_dataDir, "assets", Str(asset, "oid"), Str(asset, "filename"));
            var sums = new double[256];
            var counts = new int[256];
            using (var picture = new Bitmap(path))
            {
                if (picture.Width < 16 || picture.Height < 16)
                {
                    throw new ApiException(500, $"Marker picture {Str(asset, "oid")} is smaller than 16x16");
                }
                for (int y = 0; y < picture.Height; y++)
                {
                    for (int x = 0; x < picture.Width; x++)
                    {
                        var color = picture.GetPixel(x, y);
                        int cell = y * 16 / picture.Height * 16 + x * 16 / picture.Width;
                        sums[cell] += 0.299 * color.R + 0.587 * color.G + 0.114 * color.B;
                        counts[cell]++;
                    }
                }
            }
            return string.Concat(sums.Select((sum, cell) => ((int)Math.Round(sum / counts[cell], MidpointRounding.AwayFromZero)).ToString("x2")));
        }

        // The zip the offline store unpacks: assets/assets.json, assets/{oid}/{file}, otf/{oid}.otf, {oid}/project.json.
        private object Download(Call call)
        {
            var project = VisibleProject(call, call.Args[0]);
            var oid = Str(project, "oid");
            using (var stream = new MemoryStream())
            {
                using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
                {
                    var assets = ProjectAssets(project).ToList();
                    AddText(zip, "assets/assets.json", new JsonArray(assets.Select(a => a.DeepClone()).ToArray()));
                    foreach (var assetOid in assets.Select(a => Str(a, "oid")))
                    {
                        var dir = Path.Combine(_dataDir, "assets", assetOid);
                        foreach (var file in Directory.Exists(dir) ? Directory.GetFiles(dir, "*", SearchOption.AllDirectories) : new string[0])
                        {
                            zip.CreateEntryFromFile(file, $"assets/{assetOid}/{file.Substring(dir.Length + 1).Replace('\\', '/')}");
                        }
                    }
                    if (ProjectOtf(project) is byte[] otf)
                    {
                        using (var entry = zip.CreateEntry($"otf/{oid}.otf").Open())
                        {
                            entry.Write(otf, 0, otf.Length);
                        }
                    }
                    var full = (JsonObject)ProjectJson(project, true, true);
                    full["targets"] = new JsonArray(TargetsOf(project).Select(t => Resolve(t, true)).ToArray());
                    AddText(zip, $"{oid}/project.json", full);
                }
                return new Binary { Bytes = stream.ToArray(), Type = "application/zip" };
            }
        }

        private static void AddText(ZipArchive zip, string name, JsonNode json)
        {
            using (var writer = new StreamWriter(zip.CreateEntry(name).Open(), new UTF8Encoding(false)))
            {
                writer.Write(json.ToJsonString(Plain));
            }
        }

        // Assets

        private IEnumerable<JsonNode> ProjectAssets(JsonNode project)
        {
            var oids = new HashSet<string>();
            foreach (var node in TargetsOf(project).Prepend(project))
            {
                CollectAssets(node, oids);
            }
            return _assets.Where(a => oids.Contains(Str(a, "oid")));
        }

        private static void CollectAssets(JsonNode node, HashSet<string> oids)
        {
            var children = node is JsonObject obj ? obj.Select(pair => pair) : Items(node).Select(item => new KeyValuePair<string, JsonNode>(null, item));
            foreach (var pair in children)
            {
                if (AssetKeys.Contains(pair.Key) && Oid(pair.Value) != null)
                {
                    oids.Add(Oid(pair.Value));
                }
                else if (pair.Value is JsonObject || pair.Value is JsonArray)
                {
                    CollectAssets(pair.Value, oids);
                }
            }
        }

        private JsonNode VisibleAsset(Call call, string oid)
        {
            var asset = Find(_assets, oid);
            return VisibleProjects(call).Any(p => ProjectAssets(p).Contains(asset)) ? asset : throw new ApiException(403, "Asset not accessible");
        }

        private object AssetFile(Call call)
        {
            var dir = Path.Combine(_dataDir, "assets", Str(VisibleAsset(call, call.Args[0]), "oid"));
            var path = Path.GetFullPath(Path.Combine(dir, call.Args[1]));
            if (!path.StartsWith(dir + Path.DirectorySeparatorChar) || !File.Exists(path))
            {
                throw new ApiException(404, $"Asset {call.Args[0]} has no file {call.Args[1]}");
            }
            var types = new Dictionary<string, string> { [".png"] = "image/png", [".jpg"] = "image/jpeg", [".glb"] = "model/gltf-binary", [".mp4"] = "video/mp4" };
            types.TryGetValue(Path.GetExtension(path).ToLowerInvariant(), out var type);
            return new Binary { Bytes = File.ReadAllBytes(path), Type = type ?? "application/octet-stream" };
        }

        // Datasheets: attached by oid to a project (GLOBAL), a target (SPACE) or an element (SPACE ELEMENT).

        private IEnumerable<(string Oid, string Type, string Element, string Container, string Project)> SheetUses(Call call)
        {
            foreach (var project in VisibleProjects(call))
            {
                var uses = Items(project["datasheets"]).Select(s => (s, "GLOBAL", project, project))
                    .Concat(TargetsOf(project).SelectMany(t => Items(t["datasheets"]).Select(s => (s, "SPACE", t, t))))
                    .Concat(TargetsOf(project).SelectMany(t => Items(t["elements"]).SelectMany(e => Items(e["datasheets"]).Select(s => (s, "SPACE ELEMENT", e, t)))));
                foreach (var (sheet, type, owner, container) in uses)
                {
                    yield return (Oid(sheet), type, Str(owner, "name"), Str(container, "name"), Str(project, "name"));
                }
            }
        }

        private JsonNode FindSheet(string oid) => _datasheets.FirstOrDefault(d => Str(d, "oid") == oid);

        private object DatasheetRefs(Call call) => new JsonArray(SheetUses(call).Where(u => FindSheet(u.Oid) != null).Select(u => (JsonNode)new JsonObject
        {
            ["element_type"] = u.Type,
            ["element_name"] = u.Element,
            ["container_name"] = u.Container,
            ["project_name"] = u.Project,
            ["template_name"] = Str(FindSheet(u.Oid)["template"], "name"),
            ["datasheet_id"] = u.Oid,
            ["updated"] = Str(FindSheet(u.Oid), "updated"),
        }).ToArray());

        private JsonArray Sheets(JsonNode list) =>
            new JsonArray(Items(list).Select(d => d is JsonValue ? FindSheet(Text(d))?.DeepClone() : d.DeepClone()).Where(d => d != null).ToArray());

        // JSON helpers

        // A copy with asset oids replaced by the assets and datasheet oids by the datasheets (or the
        // datasheets left out).
        private JsonNode Resolve(JsonNode node, bool withDatasheets)
        {
            var copy = node.DeepClone();
            Expand(copy, withDatasheets);
            return copy;
        }

        private void Expand(JsonNode node, bool withDatasheets)
        {
            if (!(node is JsonObject obj))
            {
                foreach (var item in Items(node))
                {
                    Expand(item, withDatasheets);
                }
                return;
            }
            foreach (var key in obj.Select(pair => pair.Key).ToList())
            {
                var asset = AssetKeys.Contains(key) && obj[key] is JsonValue ? _assets.FirstOrDefault(a => Str(a, "oid") == Text(obj[key])) : null;
                if (key == "datasheets" && !withDatasheets)
                {
                    obj.Remove(key);
                }
                else if (key == "datasheets")
                {
                    obj[key] = Sheets(obj[key]);
                }
                else if (asset != null)
                {
                    obj[key] = asset.DeepClone();
                }
                else
                {
                    Expand(obj[key], withDatasheets);
                }
            }
        }

        private JsonNode Load(string name) => JsonNode.Parse(File.ReadAllText(Path.Combine(_dataDir, name)));

        private static JsonNode Find(JsonArray items, string oid) =>
            items.FirstOrDefault(i => Str(i, "oid") == oid) ?? throw new ApiException(404, $"Unknown oid {oid}");

        private static IEnumerable<JsonNode> Items(JsonNode list) => (list as JsonArray)?.Where(i => i != null) ?? Enumerable.Empty<JsonNode>();

        private static string Oid(JsonNode node) => node is JsonValue ? Text(node) : Str(node, "oid");

        private static string Str(JsonNode node, string key) => node?[key] is JsonValue value ? value.ToString() : null;

        private static string Text(JsonNode node) => node is JsonValue value && value.TryGetValue(out string text) ? text : null;

        private static JsonNode Field(JsonObject obj, string name) =>
            obj.FirstOrDefault(pair => string.Equals(pair.Key, name, StringComparison.OrdinalIgnoreCase)).Value;

        private static JsonObject ParseObject(string body)
        {
            try
            {
                return JsonNode.Parse(body ?? "") as JsonObject ?? throw new ApiException(400, "Body must be a JSON object");
            }
            catch (Exception e) when (!(e is ApiException))
            {
                throw new ApiException(400, "Body is not JSON: " + e.Message);
            }
        }

        private sealed class Call
        {
            public string[] Args;
            public NameValueCollection Query;
            public string Body;
            public int UserId;
            public int Role;
            public string ProjectOid;

            public bool Flag(string name) => string.Equals(Query[name], "true", StringComparison.OrdinalIgnoreCase);
        }

        private sealed class Binary
        {
            public byte[] Bytes;
            public string Type;
        }

        private sealed class ApiException : Exception
        {
            public int Code { get; }

            public ApiException(int code, string message) : base(message)
            {
                Code = code;
            }
        }
    }
}

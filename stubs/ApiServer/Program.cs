// Stand-in for the product's API server, which is not part of this code and is not rebuilt. It answers the
// add-in's HTTP/JSON calls from data.json beside it; what the add-in saves is kept in memory for the run.
using System.Globalization;
using System.IO.Compression;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
builder.Services.ConfigureHttpJsonOptions(o => { o.SerializerOptions.PropertyNamingPolicy = null; o.SerializerOptions.PropertyNameCaseInsensitive = true; });
var app = builder.Build();
var dataFile = new[] { Path.Combine(AppContext.BaseDirectory, "data.json"), Path.Combine(app.Environment.ContentRootPath, "data.json") }.First(File.Exists);
var server = new Server(J.Parse(File.ReadAllText(dataFile))!);
app.Run(server.Handle);
app.Run();

sealed class ApiEx(int code, string message) : Exception(message) { public int Code = code; }

static class J
{
    public static readonly JsonNodeOptions NodeOpts = new() { PropertyNameCaseInsensitive = true };
    public static readonly JsonSerializerOptions Out = new() { PropertyNamingPolicy = null, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
    public static readonly StringComparer CI = StringComparer.OrdinalIgnoreCase;
    public static JsonNode? Parse(string s) => string.IsNullOrWhiteSpace(s) ? null : JsonNode.Parse(s, NodeOpts);
    public static JsonNode? G(this JsonNode? n, string k) => n is JsonObject o && o.TryGetPropertyValue(k, out var v) ? v : null;
    public static string? S(this JsonNode? n, string k) => Str(n.G(k));
    public static int I(this JsonNode? n, string k) => (int)(Num(n.G(k)) ?? 0);
    public static List<JsonNode?> L(this JsonNode? n, string k) => n.G(k) is JsonArray a ? a.ToList() : new();
    public static bool Eq(string? a, string? b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
    public static string? Str(JsonNode? v) => v is JsonValue jv ? (jv.TryGetValue<string>(out var s) ? s : jv.ToJsonString()) : null;
    public static double? Num(JsonNode? v)
    {
        if (v is not JsonValue jv) return null;
        if (jv.TryGetValue<double>(out var d)) return d;
        return jv.TryGetValue<string>(out var s) && double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : null;
    }
    public static bool True(JsonNode? v) => v is JsonValue jv && (jv.TryGetValue<bool>(out var b) ? b : Eq(Str(v), "true"));
    public static JsonArray Arr(IEnumerable<string?> xs) => new(xs.Select(x => (JsonNode?)x).ToArray());
    public static string Fmt(double? v) => v?.ToString("0.####", CultureInfo.InvariantCulture) ?? "";
    public static string[] With(string[] t, int i, string v) { var c = (string[])t.Clone(); c[i] = v; return c; }
    public static JsonObject Ui(string? id, string? model, string? view, JsonArray? ranges = null, string msg = "", JsonObject? options = null, JsonObject? state = null) => new()
    {
        ["id"] = id, ["command"] = null, ["status"] = new JsonObject { ["status"] = true, ["message"] = msg }, ["state"] = state ?? new JsonObject(),
        ["ranges"] = ranges ?? new JsonArray(), ["actions"] = new JsonArray(), ["events"] = new JsonObject(), ["options"] = options ?? new JsonObject(),
        ["params"] = new JsonObject(), ["dirtyCells"] = new JsonArray(), ["model"] = model, ["view"] = view,
    };
    public static JsonObject Range(string type, int r1, int c1, int r2, int c2, string? dim, string? model, IEnumerable<string?> values, JsonObject? maps = null, string? table = null) => new()
    {
        ["startRow"] = r1, ["startColumn"] = c1, ["endRow"] = r2, ["endColumn"] = c2, ["type"] = type, ["model"] = model, ["dimension"] = dim,
        ["tableId"] = table, ["hierarchyRoots"] = new JsonArray(), ["maps"] = maps ?? new JsonObject(), ["values"] = Arr(values), ["cells"] = null,
    };
}

sealed class Dim
{
    public string Name = "", Type = "Standard";
    public List<string> Order = new();
    public Dictionary<string, List<string>> Kids = new(J.CI);
    public Dictionary<string, string> Parent = new(J.CI), Canon = new(J.CI), Labels = new(J.CI);
    public static Dim From(JsonNode n)
    {
        var d = new Dim { Name = n.S("dimension")!, Type = n.S("type") ?? "Standard" };
        foreach (var (p, kids) in n.G("members") as JsonObject ?? new()) { d.Add(p, null); foreach (var k in (JsonArray)kids!) d.Add(J.Str(k)!, p); }
        if (d.Order.Count == 0) d.Add(d.Name, null);
        // a member's label (its name) is shown instead of its code on request and is read back as the member
        foreach (var (c, l) in n.G("labels") as JsonObject ?? new()) { d.Labels[d.Member(c)] = J.Str(l)!; d.Canon.TryAdd(J.Str(l)!, d.Member(c)); }
        return d;
    }
    public void Add(string m, string? parent)
    {
        if (!Canon.ContainsKey(m)) { Canon[m] = m; Order.Add(m); }
        if (parent == null) return;
        m = Canon[m]; Parent[m] = Canon[parent];
        if (!Kids.TryGetValue(parent, out var l)) Kids[Canon[parent]] = l = new();
        l.Add(m);
    }
    public string Root => Roots.First();
    public IEnumerable<string> Roots => Order.Where(m => !Parent.ContainsKey(m));
    public List<string> Children(string m) => Kids.TryGetValue(m, out var l) ? l : new();
    public bool Leaf(string m) => Children(m).Count == 0;
    public IEnumerable<string> Desc(string m) { foreach (var c in Children(m)) { yield return c; foreach (var x in Desc(c)) yield return x; } }
    public IEnumerable<string> Leaves(string m) => Leaf(m) ? new[] { m } : Desc(m).Where(Leaf);
    public IEnumerable<string> All => Roots.SelectMany(r => Desc(r).Prepend(r));
    public List<string> Ancestors(string m) { var l = new List<string>(); while (Parent.TryGetValue(m, out var p)) { l.Add(p); m = p; } return l; }
    public string RootOf(string m) => Ancestors(m).LastOrDefault() ?? m;
    public bool Under(string m, string a) => J.Eq(m, a) || Ancestors(m).Contains(a, J.CI);
    // a member may also be named as a cube formula names it, "[Dimension].[Member]" (the EQA migration keeps that name)
    public string? Find(string? m) => m?.Trim() is string t && Canon.TryGetValue(t.StartsWith($"[{Name}].[", StringComparison.OrdinalIgnoreCase) && t.EndsWith(']') ? t[(Name.Length + 4)..^1] : t, out var c) ? c : null;
    public string Member(string? m) => Find(m) ?? throw new ApiEx(412, $"Member '{m}' is not in dimension '{Name}'");
    public JsonObject ToJson() => new()
    {
        ["dimension"] = Name, ["type"] = Type,
        ["members"] = new JsonObject(All.Where(m => !Leaf(m) || !Parent.ContainsKey(m)).Select(m => KeyValuePair.Create(m, (JsonNode?)J.Arr(Children(m))))),
    };
}

sealed class Model
{
    public string Name = "", Type = "Standard";
    public List<Dim> Dims = new();
    public Dictionary<string, double> Cells = new(J.CI);
    public Dim? D(string? n) => Dims.FirstOrDefault(d => J.Eq(d.Name, n));
    public static string Key(IEnumerable<string> t) => string.Join("|", t);
    public static Model From(JsonNode n)
    {
        var m = new Model { Name = n.S("model")!, Type = n.S("type") ?? "Standard" };
        foreach (var d in n.L("dimensions")) m.Dims.Add(Dim.From(d!));
        foreach (var row in n.L("cells"))
        {
            var t = new string[m.Dims.Count]; int series = -1; JsonObject? vals = null;
            for (int i = 0; i < t.Length; i++)
                if (row.G(m.Dims[i].Name) is JsonObject o) { series = i; vals = o; }
                else t[i] = m.Dims[i].Member(row.S(m.Dims[i].Name) ?? m.Dims[i].Root);
            if (vals == null) { if (J.Num(row.G("value")) is double x) m.Cells[Key(t)] = x; continue; }
            foreach (var (k, v) in vals) m.Cells[Key(J.With(t, series, m.Dims[series].Member(k)))] = J.Num(v) ?? 0;
        }
        return m;
    }
    public JsonObject ToJson(bool data) => new()
    {
        ["model"] = Name, ["type"] = Type, ["dimensions"] = new JsonArray(Dims.Select(d => (JsonNode?)d.ToJson()).ToArray()),
        ["cells"] = new JsonArray(data ? Cells.Select(c => (JsonNode?)CellJson(c.Key.Split('|'), c.Value)).ToArray() : Array.Empty<JsonNode?>()),
    };
    JsonObject CellJson(string[] t, double v) { var o = new JsonObject(); for (int i = 0; i < t.Length; i++) o[Dims[i].Name] = t[i]; o["value"] = v; return o; }
    public double? Value(string[] t)
    {
        int d = 0;
        while (d < t.Length && Dims[d].Leaf(t[d])) d++;
        if (d == t.Length) return Cells.TryGetValue(Key(t), out var v) ? v : null;
        double? s = null;
        foreach (var c in Dims[d].Children(t[d])) if (Value(J.With(t, d, c)) is double x) s = (s ?? 0) + x;
        return s;
    }
    public List<string[]> LeafTuples(string[] t)
    {
        IEnumerable<string[]> acc = new[] { Array.Empty<string>() };
        for (int i = 0; i < t.Length; i++) { int k = i; acc = acc.SelectMany(a => Dims[k].Leaves(t[k]).Select(l => a.Append(l).ToArray())).ToList(); }
        return acc.ToList();
    }
}

sealed class View
{
    public Dictionary<string, string> Pov = new(J.CI);
    public List<string> RowDims = new(), ColDims = new();
    public List<string[]> Rows = new(), Cols = new();
    public View Copy() => new() { Pov = new(Pov, J.CI), RowDims = new(RowDims), ColDims = new(ColDims), Rows = Rows.Select(t => (string[])t.Clone()).ToList(), Cols = Cols.Select(t => (string[])t.Clone()).ToList() };
    public static View From(Model m, JsonNode? lay)
    {
        var v = new View();
        foreach (var (axis, dims, tuples) in new[] { ("rows", v.RowDims, v.Rows), ("columns", v.ColDims, v.Cols) })
        {
            IEnumerable<string[]> acc = new[] { Array.Empty<string>() };
            foreach (var (dn, ms) in lay.G(axis) as JsonObject ?? new())
            {
                var d = m.D(dn) ?? throw new ApiEx(412, $"Dimension '{dn}' is not in model '{m.Name}'");
                var list = (ms as JsonArray ?? new()).Select(x => d.Member(J.Str(x))).ToList();
                dims.Add(d.Name); acc = acc.SelectMany(a => list.Select(x => a.Append(x).ToArray())).ToList();
            }
            if (dims.Count > 0) tuples.AddRange(acc);
        }
        foreach (var (dn, mv) in lay.G("pov") as JsonObject ?? new()) if (m.D(dn) is Dim d) v.Pov[d.Name] = d.Member(J.Str(mv));
        if (v.Rows.Count == 0 || v.Cols.Count == 0) return Default(m);
        v.Complete(m);
        return v;
    }
    public static View Default(Model m)
    {
        var v = new View();
        Dim r = m.Dims[0], c = m.Dims[Math.Min(1, m.Dims.Count - 1)];
        v.RowDims.Add(r.Name); v.Rows.AddRange(r.Children(r.Root).Prepend(r.Root).Select(x => new[] { x }));
        if (c != r) { v.ColDims.Add(c.Name); v.Cols.AddRange(c.Children(c.Root).Append(c.Root).Select(x => new[] { x })); }
        v.Complete(m);
        return v;
    }
    public void Complete(Model m)
    {
        foreach (var d in RowDims.Concat(ColDims)) Pov.Remove(d);
        foreach (var d in m.Dims) if (!RowDims.Contains(d.Name) && !ColDims.Contains(d.Name) && !Pov.ContainsKey(d.Name)) Pov[d.Name] = d.Root;
    }
    public string[] Tuple(Model m, int r, int c) => m.Dims.Select(d =>
        RowDims.IndexOf(d.Name) is var i and >= 0 ? Rows[r][i] : ColDims.IndexOf(d.Name) is var j and >= 0 ? Cols[c][j] : Pov[d.Name]).ToArray();
}

sealed class Item
{
    public string Id = "", ParentId = "", Name = "", Type = "", CreatedOn = DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'");
    public string? Model, Script;
    public View? Layout;
    public byte[]? Bytes;
    public string? Ext, ChangeId;
    public JsonArray? Design;
}

sealed record Head(int Fixed, int Start, int Count);
sealed record Loc(string Kind, int D = -1, int Idx = -1, string? Dim = null);
sealed record Comment(string Id, string Key, string Text, string User, string Date);

sealed class Grid
{
    public Model M = null!;
    public View V = new();
    public List<Head> Rh = new(), Ch = new();
    public List<(int R, int C, string Dim)> PovCells = new();
    public JsonNode? Data;
}

sealed class Session { public string User = "", Tenant = ""; public List<string> Notes = new(); }

sealed class Server
{
    readonly object gate = new();
    readonly JsonNode cfg, user;
    readonly List<Model> models;
    readonly List<Item> items;
    readonly HashSet<string> favorites = new();
    readonly Dictionary<string, Session> sessions = new();
    readonly Dictionary<string, JsonNode> tables = new();
    readonly Dictionary<string, List<JsonObject>> history = new(J.CI);
    readonly List<Comment> comments = new();
    int seq;
    string who = "";

    public Server(JsonNode data)
    {
        cfg = data.G("server") ?? new JsonObject(); user = data.G("user")!;
        models = data.L("models").Select(m => Model.From(m!)).ToList();
        var vars = data.L("variables").Select(v => v!.DeepClone()).ToList();
        tables["variables"] = new JsonArray(vars.ToArray());
        items = data.L("repository").Select(n => new Item
        {
            Id = n.S("id")!, ParentId = n.S("parentId") ?? "", Name = n.S("name")!, Type = n.S("type")!, Model = Mod(n.S("model"), false)?.Name, Script = n.S("script"),
            Layout = n.G("layout") is JsonNode l ? View.From(Mod(n.S("model"))!, l) : null,
        }).ToList();
    }

    public async Task Handle(HttpContext ctx)
    {
        string path = ctx.Request.Path.Value ?? "/", method = ctx.Request.Method.ToUpperInvariant();
        try
        {
            if (!path.StartsWith("/api/", StringComparison.OrdinalIgnoreCase)) throw new ApiEx(404, $"No such resource {path}");
            string p = path[5..].TrimEnd('/');
            IFormCollection? form = ctx.Request.ContentType?.StartsWith("multipart/", StringComparison.OrdinalIgnoreCase) == true ? await ctx.Request.ReadFormAsync() : null;
            JsonNode? body = null;
            if (form == null)
            {
                var text = await new StreamReader(ctx.Request.Body).ReadToEndAsync();
                try { body = J.Parse(text); } catch (JsonException) { throw new ApiEx(412, "The request body is not JSON"); }
            }
            object? result;
            lock (gate)
            {
                if (J.Eq(p, "login") || J.Eq(p, "login/ui/authenticate"))
                    result = method == "DELETE" ? Logout(ctx) : Login(body);
                else
                {
                    var token = ctx.Request.Headers["X-AUTH-TOKEN"].ToString();
                    if (!sessions.TryGetValue(token, out var s)) throw new ApiEx(401, "Session expired. Login is required.");
                    who = s.User;
                    result = Dispatch(ctx, method, p, body, s, form);
                }
            }
            await Send(ctx, 200, result);
        }
        catch (ApiEx e) { await Send(ctx, e.Code, new JsonObject { ["message"] = e.Message, ["errorCode"] = e.Code.ToString() }); }
        catch (Exception e) { await Send(ctx, 500, new JsonObject { ["message"] = e.Message }); }
    }

    static async Task Send(HttpContext ctx, int code, object? r)
    {
        ctx.Response.StatusCode = code;
        if (r is byte[] bytes) { ctx.Response.ContentType = "application/octet-stream"; await ctx.Response.Body.WriteAsync(bytes); return; }
        ctx.Response.ContentType = "application/json; charset=utf-8";
        await ctx.Response.WriteAsync(r is JsonNode n ? n.ToJsonString(J.Out) : "null");
    }

    object? Dispatch(HttpContext ctx, string method, string p, JsonNode? b, Session s, IFormCollection? form)
    {
        switch (p)
        {
            case "security/user": return UserInfo(s);
            case "security/switchTenant":
                s.Tenant = Tenants().FirstOrDefault(t => J.Eq(t, b.S("tenant"))) ?? throw new ApiEx(412, $"No access to application '{b.S("tenant")}'");
                return JsonValue.Create(s.Tenant);
            case "addinRelease/config": return Release();
            case "ui/notification": { var a = J.Arr(Array.Empty<string>()); foreach (var n in s.Notes) a.Add(new JsonObject { ["id"] = NewId("n"), ["userId"] = s.User, ["isRead"] = false, ["message"] = n }); s.Notes.Clear(); return a; }
            case "ui/fileCabinet/runModels/adhoc": return J.Arr(models.Select(m => m.Name));
            case "ui/fileCabinet/runModels/esm": return J.Arr(models.Where(m => m.Type == "ESMSource").Select(m => m.Name));
            case "dataSource" when method == "GET": return J.Arr(models.Where(m => m.Type == "ESMSource").Select(m => m.Name));
            case "ui/fileCabinet/runReports/items": return ReportList(b, false);
            case "ui/fileCabinet/designReports/items": return ReportList(b, true);
            case "model/allModels": return new JsonArray(models.Select(m => (JsonNode?)new JsonObject { ["model"] = m.Name, ["type"] = m.Type, ["dataSource"] = m.Name, ["status"] = "materialized" }).ToArray());
            case "model/normalizeCells": return Normalize(b);
            case "model/addDimension": case "model/changeDimensionType": case "model/deleteDimension": return EditDimension(p[6..], b);
            case "model/import": return Import(form);
            case "ui/member/getMembers": return Members(b);
            case "ui/member/search": return SearchMembers(b);
            case "ui/member/povProperties": { var d = Dimension(b.S("model"), b.S("dimension")); return new JsonObject { ["allowMultiselect"] = d.Type is not ("Account" or "Scenario"), ["maxMultiselectCount"] = d.All.Count() }; }
            case "variableLookup/get": return new JsonObject { ["model"] = b.S("model"), ["dimension"] = b.S("dimension"), ["members"] = new JsonArray(Vars(b.S("model"), b.S("dimension")).Select(v => v.DeepClone()).ToArray()) };
            case "ui/ebr/getFormulaValues": return FormulaValues(b, false).Also(o => { o["options"]!["enableComments"] = J.True(user.G("settings").G("enableComments")); o["options"]!["enableDataCellTracking"] = J.True(user.G("settings").G("enableDataCellTracking")); });
            case "ui/ebr/setFormulaValues": return FormulaValues(b, true);
            case "ui/ebr/comments": { var dp = b.G("{DATA_POINT}"); var m = Mod(dp.S("model"))!; return AddComment(m, Tuple(m, dp.G("members")), b.S("{COMMENT}") ?? ""); }
            case "ui/ebr/getFormulaManagementCommentary": return Commentary(b);
            case "breakback": return Breakback(b);
            case "drillthrough/ui/refresh": return DrillRefresh(b);
            case "ui/snapshot/save": case "ui/snapshot/saveTemp": return SaveSnapshot(b, s, p.EndsWith("Temp"));
            case "ui/snapshot/get": { var it = Get(b.G("params").S("snapshotId")); return J.Ui(it.Id, it.Model, it.Name, (JsonArray?)it.Design?.DeepClone()); }
            case "ui/predict/getSignals": return Signals(b);
            case "ui/report/getMetadata": return Report("designReport", b);
            case "ui/report/getSettings": return new JsonObject { ["maxAttributesPerDataCell"] = models.Max(m => m.Dims.Count) };
            case "ui/calcScript/open": return OpenScript(b);
            case "ui/calcScript/run": return RunScript(b, s);
            case "ui/download/metadata": case "ui/download/data": case "ui/executor/get": case "ui/executor/cancel": case "ui/lrprequest/all": return Tasks(p, b, s);
            case "ui/calcScript/getschedmetadata": case "ui/calcScript/updateschedmetadata": case "ui/scheduleManager/getschedmetadata": case "ui/scheduleManager/updateschedmetadata":
            case "ui/scheduleManager/get": case "ui/scheduleManager/refresh": case "ui/scheduleManager/save": case "ui/scheduleManager/delete": return Schedule(p, b);
            case "ui/calcScript/rename": return Rename(b, "calcscript");
            case "ui/calcScript/deleteItem": return DeleteItem(b, "calcscript");
            case "ui/calcScript/get": case "ui/calcScript/refresh": case "ui/calcScript/save": case "ui/calcScript/delete": return CalcScript(p[14..], b);
            case "ui/calcScript/getvarmetadata": return Parameters(b);
            case "modeldesigner/refresh": return Screen("modeldesigner", b == null ? "get" : "save", b);
            case "variableSetup/ui/get/varMetaData": return VarMetaData(b);
            case "variableSetup/ui/save/varMetaData": return SetVariable(b);
            case "file/upload": case "sourceDataLoad/upload": return Upload(p, form, ctx);
            case "file/download":
                var doc = items.FirstOrDefault(i => i.Bytes != null && i.Id == b.G("params").S("documentId")) ?? throw new ApiEx(404, "No such document");
                ctx.Response.Headers["X-IXBELOR-fileExtension"] = doc.Ext; ctx.Response.Headers["X-IXBELOR-changeId"] = doc.ChangeId; return doc.Bytes;
        }
        if (p.StartsWith("modeldesigner/modelLight/"))
        {
            var m = Mod(Uri.UnescapeDataString(p[25..]))!;
            return new JsonObject { ["model"] = m.Name, ["type"] = m.Type, ["dimensions"] = new JsonArray(m.Dims.Select(d => (JsonNode?)new JsonObject { ["dimension"] = d.Name, ["type"] = d.Type, ["attribute"] = false, ["attributeBaseDimensionName"] = null }).ToArray()) };
        }
        if (p.StartsWith("model/export/v2/") || p.StartsWith("dataSource/export/")) return Export(Uri.UnescapeDataString(p[(p.LastIndexOf('/') + 1)..]), ctx.Request.Query, s);
        if (Regex.Match(p, @"^dataHistory/(\w+)/cellHistory$") is { Success: true } hm) return CellHistory(hm.Groups[1].Value, b);
        if (Regex.Match(p, @"^ui/(adhoc|adhocDesigner|esmView|esmViewDesigner|report)/(\w+)$") is { Success: true } gm && GridOps.Contains(gm.Groups[2].Value)) return GridOp(gm.Groups[1].Value, gm.Groups[2].Value, b);
        if (J.Eq(p, "ui/item/open")) return Open(b, b.S("type") is string t && t.StartsWith("esm", StringComparison.OrdinalIgnoreCase) ? "esmView" : "adhoc");
        if (p.StartsWith("ui/fileCabinet/")) return Cabinet(p[15..], b);
        if (p is "ui/dataExport/export" or "ui/dataExport/import") return DataExport(ctx, p, b, form);
        if (p is "audit/ui" or "audit/ui/refresh" or "stats/dbStats")
            return J.Ui(p, null, p, p.StartsWith("audit") ? FloatingRanges(new[] { "Date", "User", "Model", "Cell", "Old Value", "New Value" }, history.SelectMany(h => h.Value.Select(e => new[] { e.S("date")!, e.S("user")!, h.Key.Split('|')[0], string.Join(",", h.Key.Split('|').Skip(1)), e.S("oldValue")!, e.S("newValue")! })).OrderByDescending(r => r[0]).ToList(), "audit")
                : FloatingRanges(new[] { "Model", "Dimensions", "Members", "Cells" }, models.Select(m => new[] { m.Name, $"{m.Dims.Count}", $"{m.Dims.Sum(d => d.All.Count())}", $"{m.Cells.Count}" }).ToList(), "dbStats"));
        if (Regex.Match(p, @"^ui/user/(accessKey|refreshAccessKey|saveAccessKey|deleteAccessKey)$") is { Success: true } ak)
            return Screen("ui/user/accessKey", ak.Groups[1].Value switch { "saveAccessKey" => "save", "deleteAccessKey" => "delete", _ => "get" }, b);
        if (p is "admin/tenants" or "admin/supportUser" or "admin/deleteSupportUser") return Screen(p.Replace("deleteS", "s"), method == "GET" ? "get" : p.Contains("delete") ? "delete" : "save", b);
        if (p is "admin/newTenant" or "admin/deleteTenant") return method == "GET" ? ScreenUi(p, "Fill in the application") : TenantApps(p, b);
        if (p.LastIndexOf('/') is int sl and > 0 && Screens.ContainsKey(p[..sl]) && p[(sl + 1)..] is var sv && (ReadVerbs.Contains(sv) || DropVerbs.Contains(sv) || sv is "save" or "createModel"))
            return Screen(p[..sl], sv, b);
        return Generic(method, p, b);
    }

    // session and user
    IEnumerable<string> Tenants() => user.L("tenants").Select(J.Str).OfType<string>();
    JsonNode Login(JsonNode? b)
    {
        if (!J.Eq(b.S("username"), user.S("username")) || b.S("password") != user.S("password")) throw new ApiEx(401, "Invalid user name or password");
        string? tc = b.S("tenantCode");
        var tenant = string.IsNullOrWhiteSpace(tc) ? Tenants().First() : Tenants().FirstOrDefault(t => J.Eq(t, tc)) ?? throw new ApiEx(412, $"User has no access to application '{tc}'");
        var token = Guid.NewGuid().ToString("N");
        sessions[token] = new Session { User = user.S("username")!, Tenant = tenant };
        return JsonValue.Create(token);
    }
    JsonNode Logout(HttpContext ctx)
    {
        var token = ctx.Request.Headers["X-AUTH-TOKEN"].ToString();
        if (!sessions.Remove(token, out var s)) throw new ApiEx(401, "Not logged in");
        return JsonValue.Create(s.User);
    }
    JsonObject Release()
    {
        string v = cfg.S("version") ?? "1.0", b = cfg.S("releaseBase") ?? "";
        return new JsonObject { ["CurrentReleaseVersion"] = v, ["XlClickonceUrl"] = $"{b}/{v}/SpotlightXL.application", ["PptClickonceUrl"] = $"{b}/{v}/SpotlightPPT.application", ["WordClickonceUrl"] = $"{b}/{v}/SpotlightWord.application" };
    }
    JsonObject UserInfo(Session s)
    {
        int chunk = cfg.I("chunkSize"), calls = cfg.I("maxConcurrentCalls");
        var o = new JsonObject
        {
            ["attributes"] = false, ["role"] = user.S("role"), ["roleDescription"] = $"{user.S("role")} of {s.Tenant}", ["groups"] = string.Join(",", user.L("groups").Select(J.Str)),
            ["tenant"] = s.Tenant, ["tenants"] = J.Arr(Tenants()), ["email"] = user.S("email"), ["sys"] = false, ["version"] = cfg.S("version"), ["spotlightXLSupport"] = "true",
            ["clickonceVersionInfo"] = "", ["restrict"] = new JsonArray(), ["progressBarSetting"] = 1, ["chunkSize"] = chunk, ["maxNoOfConcurrentAPICalls"] = calls,
            ["ebrPerf_ChunkSize"] = chunk, ["ebrPerf_MaxNoOfConcurrentAPICalls"] = calls, ["excelSettings"] = new JsonObject(), ["addinReleaseConfig"] = Release(),
        };
        foreach (var (k, v) in user.G("settings") as JsonObject ?? new()) o[k] = v?.DeepClone();
        return o;
    }

    // models and members
    Model? Mod(string? name, bool need = true) => models.FirstOrDefault(m => J.Eq(m.Name, name)) ?? (need ? throw new ApiEx(412, $"Model '{name}' does not exist") : null);
    Dim Dimension(string? model, string? dim) => Mod(model)!.D(dim) ?? throw new ApiEx(412, $"Dimension '{dim}' is not in model '{model}'");
    IEnumerable<JsonNode> Vars(string? model, string? dim) => ((JsonArray)tables["variables"]).OfType<JsonNode>().Where(v => (model == null || J.Eq(v.S("model"), model)) && (dim == null || J.Eq(v.S("dimension"), dim)));
    string Resolve(Model m, Dim d, string? s) => s != null && s.StartsWith('&') ? d.Member(Vars(m.Name, d.Name).FirstOrDefault(v => J.Eq(v.S("variable"), s[1..])).S("value") ?? s) : d.Member(s);
    string[] Tuple(Model m, JsonNode? members) => m.Dims.Select(d => members.G(d.Name) is JsonNode x ? Resolve(m, d, J.Str(x)) : d.Root).ToArray();
    // the Update Variable dialog: the models, a model's calculations and its variables (a value a dimension); an update sets the value
    JsonObject VarMetaData(JsonNode? b)
    {
        string? model = Mod(b.S("modelName"), false)?.Name;
        return new JsonObject
        {
            ["models"] = J.Arr(models.Select(m => m.Name)), ["modelName"] = model, ["calculations"] = J.Arr(items.Where(i => i.Type == "calcscript" && J.Eq(i.Model, model)).Select(i => i.Name)),
            ["variables"] = new JsonArray(Vars(model, null).GroupBy(v => v.S("variable")!, J.CI).Select(g => (JsonNode?)new JsonObject
            {
                ["name"] = g.Key, ["valInfo"] = new JsonArray(g.Select(v => (JsonNode?)new JsonObject { ["value"] = v.S("value"), ["dimension"] = v.S("dimension") }).ToArray()),
            }).ToArray()),
        };
    }
    JsonObject SetVariable(JsonNode? b)
    {
        var vi = b.G("variableInfo"); string? model = b.S("modelName");
        var v = Vars(model, vi.S("dimension")).FirstOrDefault(x => J.Eq(x.S("variable"), vi.S("name"))) ?? throw new ApiEx(404, $"No variable '{vi.S("name")}' in model '{model}'");
        v["value"] = Dimension(model, v.S("dimension")).Member(vi.S("newValue"));
        return new JsonObject { ["message"] = $"{v.S("variable")} is {v.S("value")} for {string.Join(", ", b.L("calcName").Select(J.Str))}" };
    }
    static JsonObject MemberInfo(Dim d, string x) => new() { ["rootId"] = d.RootOf(x), ["code"] = x, ["hasChildren"] = !d.Leaf(x), ["displayCode"] = x };

    JsonArray Members(JsonNode? b)
    {
        var d = Dimension(b.S("model"), b.S("dimension"));
        string? mem = b.S("member");
        IEnumerable<string> list = string.IsNullOrWhiteSpace(mem) ? d.Roots : (b.S("filter")?.ToLowerInvariant()) switch
        {
            "descendants" => d.Desc(d.Member(mem)), "leaves" or "level0" => d.Leaves(d.Member(mem)), "ancestors" => d.Ancestors(d.Member(mem)),
            "siblings" => d.Parent.TryGetValue(d.Member(mem), out var par) ? d.Children(par) : d.Roots, "member" => new[] { d.Member(mem) }, _ => d.Children(d.Member(mem)),
        };
        return new JsonArray(list.Select(x => (JsonNode?)MemberInfo(d, x)).ToArray());
    }
    JsonArray SearchMembers(JsonNode? b)
    {
        var d = Dimension(b.S("model"), b.S("dimension"));
        string q = b.S("search") ?? ""; bool exact = J.Eq(b.S("filter"), "exact");
        var scope = string.IsNullOrWhiteSpace(b.S("member")) ? d.All : d.Desc(d.Member(b.S("member")));
        return new JsonArray(scope.Where(x => exact ? J.Eq(x, q) : x.Contains(q, StringComparison.OrdinalIgnoreCase)).Select(x => (JsonNode?)new JsonObject
        {
            ["code"] = x, ["rootId"] = d.RootOf(x), ["lineage"] = new JsonArray(d.Ancestors(x).Select(a => (JsonNode?)new JsonObject { ["code"] = a, ["rootId"] = d.RootOf(a), ["lineage"] = null }).ToArray()),
        }).ToArray());
    }
    JsonArray Normalize(JsonNode? b)
    {
        var res = new JsonArray();
        foreach (var f in b as JsonArray ?? new())
        {
            var cell = f.G("cell")?.DeepClone(); var norm = (f.G("normalizedCell") ?? cell)?.DeepClone();
            if (Mod(norm.S("model"), false) is Model m && norm.G("members") is JsonObject mem)
            {
                norm!["model"] = m.Name;
                norm["members"] = new JsonObject(mem.Select(kv => m.D(kv.Key) is Dim d ? KeyValuePair.Create(d.Name, (JsonNode?)(d.Find(J.Str(kv.Value)) ?? J.Str(kv.Value))) : KeyValuePair.Create(kv.Key, kv.Value?.DeepClone())));
            }
            res.Add(new JsonObject { ["cell"] = cell, ["normalizedCell"] = norm });
        }
        return res;
    }
    JsonNode EditDimension(string op, JsonNode? b)
    {
        var m = Mod(b.S("model"))!; string dn = b.S("dimension") ?? throw new ApiEx(412, "A dimension name is needed"); var d = m.D(dn);
        switch (op)
        {
            case "addDimension":
                if (d != null) throw new ApiEx(412, $"Dimension '{dn}' already exists");
                d = new Dim { Name = dn, Type = b.S("type") ?? "Standard" }; d.Add(dn, null); m.Dims.Add(d);
                m.Cells = m.Cells.ToDictionary(c => c.Key + "|" + dn, c => c.Value, J.CI); break;
            case "changeDimensionType": (d ?? throw new ApiEx(412, $"No dimension '{dn}'")).Type = b.S("type") ?? d.Type; break;
            default:
                int i = m.Dims.IndexOf(d ?? throw new ApiEx(412, $"No dimension '{dn}'"));
                if (m.Dims.Count < 2) throw new ApiEx(412, "A model keeps at least one dimension");
                m.Cells = m.Cells.GroupBy(c => Model.Key(c.Key.Split('|').Where((_, k) => k != i)), J.CI).ToDictionary(g => g.Key, g => g.Sum(c => c.Value), J.CI);
                m.Dims.RemoveAt(i); foreach (var it in items.Where(x => x.Layout != null && J.Eq(x.Model, m.Name))) it.Layout = View.Default(m); break;
        }
        return JsonValue.Create($"{op} {dn} done on {m.Name}");
    }

    // cell values, writes and history
    void Put(Model m, string[] t, double? v)
    {
        var k = Model.Key(t); double? old = m.Cells.TryGetValue(k, out var o) ? o : null;
        if (v is double x) m.Cells[k] = x; else m.Cells.Remove(k);
        if (!history.TryGetValue(m.Name + "|" + k, out var h)) history[m.Name + "|" + k] = h = new();
        h.Add(new JsonObject { ["user"] = who, ["date"] = DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'"), ["oldValue"] = J.Fmt(old), ["newValue"] = J.Fmt(v) });
    }
    int Write(Model m, string[] t, double target, bool even = false, Func<string[], bool>? hold = null, Func<string[], double?>? weight = null)
    {
        var leaves = m.LeafTuples(t);
        var held = hold == null ? new List<string[]>() : leaves.Where(hold).ToList();
        var free = leaves.Where(l => !held.Contains(l)).ToList();
        if (free.Count == 0) throw new ApiEx(412, "Every cell below the target is held");
        double rest = target - held.Sum(l => m.Value(l) ?? 0);
        var w = free.Select(l => even ? 0 : (weight ?? m.Value)(l) ?? 0).ToList(); double tw = w.Sum();
        for (int i = 0; i < free.Count; i++) Put(m, free[i], tw != 0 ? rest * w[i] / tw : rest / free.Count);
        return free.Count;
    }
    JsonObject Breakback(JsonNode? b)
    {
        var m = Mod(b.S("modelName"))!; var per = b.G("cell").S("perspective"); // a view's cell comes as its dataCellInfo perspective
        var t = per != null ? per.Trim('[', ']').Split(',').Select((x, i) => m.Dims[i].Member(x)).ToArray() : Tuple(m, b.G("cell"));
        double x = J.Num(b.G("value")) ?? throw new ApiEx(412, "The breakback value is not a number"), cur = m.Value(t) ?? 0;
        double target = b.S("type") switch { "PERCENTAGE_UP" => cur * (1 + x / 100), "PERCENTAGE_DOWN" => cur * (1 - x / 100), _ => x };
        var holds = (b.G("hold") as JsonObject ?? new()).Select(kv => (i: m.Dims.IndexOf(m.D(kv.Key)!), ms: (kv.Value as JsonArray ?? new()).Select(J.Str).ToList())).Where(h => h.i >= 0).ToList();
        Func<string[], double?>? weight = null;
        if (J.Eq(b.S("trend"), "HISTORIC") && b.G("historic") is JsonObject hist)
        {
            var subs = hist.Select(kv => (i: m.Dims.IndexOf(m.D(kv.Key)!), mem: (kv.Value as JsonObject ?? new()).Select(e => m.D(kv.Key)?.Find(J.Str(e.Value))).LastOrDefault(v => v != null))).Where(s => s.i >= 0 && s.mem != null).ToList();
            weight = l => m.Value(subs.Aggregate(l, (a, s) => J.With(a, s.i, s.mem!)));
        }
        int n = Write(m, t, target, J.Eq(b.S("spread"), "EVEN"), l => holds.Any(h => h.ms.Any(hm => hm != null && m.Dims[h.i].Under(l[h.i], hm))), weight);
        return new JsonObject { ["status"] = true, ["message"] = $"Spread {J.Fmt(target)} over {n} cells of {Model.Key(t)}", ["cellsUpdated"] = n, ["value"] = Math.Round(target, 4) };
    }
    JsonObject FormulaValues(JsonNode? b, bool set)
    {
        var rows = new List<(JsonNode? cell, Model? m, string[]? t, JsonNode? data, string status)>();
        // Substitution variables: a value chosen for the sheet (options.subVarInfo currentValue) stands for
        // the stored one; the answer lists the variables the cells use, with the stored value as default.
        var chosen = b.G("options").L("subVarInfo"); var used = new JsonArray();
        JsonNode? Subst(Model m, JsonNode? mem) => mem is JsonObject o ? new JsonObject(o.Select(kv =>
        {
            string? x = J.Str(kv.Value); if (x == null || !x.StartsWith('&') || m.D(kv.Key) is not Dim d) return KeyValuePair.Create(kv.Key, kv.Value?.DeepClone());
            var v = Vars(m.Name, d.Name).FirstOrDefault(v => J.Eq(v.S("variable"), x[1..]));
            string? cur = chosen.FirstOrDefault(c => J.Eq(c.S("model"), m.Name) && J.Eq(c.S("variable"), x[1..])).S("currentValue");
            if (v != null && !used.Any(u => J.Eq(u.S("variable"), x[1..]) && J.Eq(u.S("model"), m.Name)))
                used.Add(new JsonObject { ["model"] = m.Name, ["dimension"] = d.Name, ["variable"] = v.S("variable"), ["defaultValue"] = v.S("value"), ["currentValue"] = cur ?? "", ["defaultValueStatus"] = "" });
            return KeyValuePair.Create(kv.Key, (JsonNode?)JsonValue.Create(string.IsNullOrEmpty(cur) ? x : cur));
        })) : mem;
        foreach (var e in b.L("values"))
        {
            var cell = e.G("cell");
            try
            {
                var m = Mod(cell.S("model"))!;
                if ((cell.S("type") ?? "@Data") is "@Data" or "@FormulaReference") { rows.Add((cell, m, Tuple(m, Subst(m, cell.G("members"))), e.G("value").G("data"), "")); continue; }
                string? x = (Subst(m, cell.G("members")) as JsonObject ?? new()).Select(kv => m.D(kv.Key) is Dim d ? Resolve(m, d, J.Str(kv.Value)) : J.Str(kv.Value)).FirstOrDefault() ?? cell.L("selection").FirstOrDefault().S("Member");
                rows.Add((cell, null, null, (JsonNode?)x, ""));
            }
            catch (ApiEx ex) { rows.Add((cell, null, null, null, ex.Message)); }
        }
        if (set)
        {
            var writes = rows.Where(r => r.m != null && J.Num(r.data) is double x && J.Fmt(r.m.Value(r.t!)) != J.Fmt(x)).ToList();
            foreach (var r in writes) Write(r.m!, r.t!, J.Num(r.data)!.Value);
        }
        var res = new JsonArray();
        foreach (var (cell, m, t, data, status) in rows)
        {
            JsonNode? value = m == null ? data?.DeepClone() : m.Value(t!) is double v ? JsonValue.Create(Math.Round(v, 4)) : null;
            var last = m == null ? null : comments.LastOrDefault(c => c.Key == m.Name + "|" + Model.Key(t!));
            var props = last == null ? null : new JsonObject { ["commentsInfo"] = new JsonObject { ["id"] = last.Id, ["summary"] = last.Text } };
            res.Add(new JsonObject { ["cell"] = cell?.DeepClone(), ["value"] = new JsonObject { ["data"] = value, ["status"] = status, ["properties"] = props } });
        }
        var opts = b.G("options")?.DeepClone() as JsonObject ?? new JsonObject(); opts["subVarInfo"] = used;
        return new JsonObject { ["values"] = res, ["options"] = opts };
    }
    JsonObject AddComment(Model m, string[] t, string text)
    {
        if (string.IsNullOrWhiteSpace(text)) throw new ApiEx(412, "The comment is empty");
        var c = new Comment(NewId("cm"), m.Name + "|" + Model.Key(t), text, who, DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm"));
        comments.Add(c);
        return new JsonObject { ["StatusCode"] = "200", ["Message"] = $"Comment added to {Model.Key(t)}", ["Data"] = new JsonObject { ["CommentId"] = c.Id, ["ContextId"] = c.Key, ["IsMain"] = comments.Count(x => x.Key == c.Key) == 1, ["CommentSummary"] = text, ["TaskId"] = "" } };
    }
    JsonArray Commentary(JsonNode? b)
    {
        var res = new JsonArray();
        foreach (var q in b as JsonArray ?? new())
        {
            var o = q!.DeepClone().AsObject(); bool who2 = J.True(q.G("displayUserAndDate"));
            var texts = q.L("commentIds").Select(J.Str).Select(id => comments.FirstOrDefault(c => c.Id == id)).OfType<Comment>().Select(c => who2 ? $"{c.Text} ({c.User}, {c.Date})" : c.Text);
            o["extractedCommentary"] = J.Arr(J.True(q.G("lineBreaks")) ? texts : new[] { string.Join(" ", texts) });
            res.Add(o);
        }
        return res;
    }
    JsonObject CellHistory(string kind, JsonNode? b)
    {
        Model m; string[] t;
        if (kind == "ebr") { var dp = b.G("{DATA_POINT}"); m = Mod(dp.S("model"))!; t = Tuple(m, dp.G("members")); }
        else
        {
            var g = Parse(b) ?? throw new ApiEx(412, "The sheet holds no grid");
            var c = b.G("params").G("{SELECTED_CELL}");
            var l = Locate(g, c.I("R"), c.I("C"));
            if (l.Kind != "data") throw new ApiEx(412, "Select a data cell");
            m = g.M; t = g.V.Tuple(m, l.D, l.Idx);
        }
        var h = m.LeafTuples(t).SelectMany(l => history.TryGetValue(m.Name + "|" + Model.Key(l), out var x) ? x.Select(e => e.DeepClone().AsObject().Also(o => o["cell"] = Model.Key(l))) : Enumerable.Empty<JsonObject>());
        return new JsonObject { ["perspective"] = $"[{string.Join(",", t)}]", ["value"] = J.Fmt(m.Value(t)), ["history"] = new JsonArray(h.OrderBy(e => e.S("date")).Select(e => (JsonNode?)e).ToArray()) };
    }

    // ad hoc grids
    static readonly HashSet<string> GridOps = new(J.CI) { "open", "refresh", "refreshAttachments", "refreshProperties", "run", "designReport", "designProperties", "save", "saveData",
        "zoomIn", "zoomInBottom", "zoomInAll", "zoomInDataLeafLevels", "zoomOut", "zoomInEnhanced", "zoomOutEnhanced", "keepOnly", "removeOnly", "pivot", "drillThrough",
        "comments", "dataCellInfo", "rename", "delete", "saveReportAndProperties", "saveAsReportAndProperties", "openInExcel" };

    JsonNode GridOp(string family, string op, JsonNode? b)
    {
        string kind = family.StartsWith("esm") ? "esmView" : family == "report" ? "executive" : "adhoc";
        if (kind == "executive" && Report(op, b) is JsonNode rep) return rep;
        switch (op)
        {
            case "rename": return Rename(b, kind);
            case "delete": return DeleteItem(b, kind);
            case "saveReportAndProperties": case "saveAsReportAndProperties": return SaveLayout(b.G("layout"), kind, op.StartsWith("saveAs")).Also(o => o["properties"] = b.G("properties")?.DeepClone() ?? J.Ui(null, null, null));
            case "save" when kind == "executive": return SaveLayout(b, kind, false)["layout"]!.DeepClone();
            case "openInExcel": return OpenInExcel(b);
            case "designProperties": return Properties(b, kind);
        }
        var g = Parse(b);
        if (g == null)
            return op is "open" or "refresh" or "refreshAttachments" or "refreshProperties" or "run" or "designReport" ? Open(b, kind) : throw new ApiEx(412, $"The sheet holds no grid to {op}");
        var p = b.G("params");
        switch (op)
        {
            case "save": case "saveData": Save(g, b); break;
            case "keepOnly": case "removeOnly": Keep(g, p, op == "keepOnly"); break;
            case "pivot": Pivot(g, p); break;
            case "drillThrough": return Drill(g, p);
            case "dataCellInfo": { var l = DataCell(g, p.G("{SELECTED_CELL}")); var t = g.V.Tuple(g.M, l.D, l.Idx); var info = new JsonObject { ["perspective"] = $"[{string.Join(",", t)}]", ["model"] = g.M.Name, ["value"] = J.Fmt(g.M.Value(t)), ["comments"] = comments.Count(c => c.Key == g.M.Name + "|" + Model.Key(t)) };
                if (family == "report") info["cell"] = new JsonObject(g.M.Dims.Select((d, i) => KeyValuePair.Create(d.Name, (JsonNode?)t[i]))); // a report's cell: one member per dimension
                return info; }
            case "comments": { var l = DataCell(g, p.G("{SELECTED_CELL}")); return AddComment(g.M, g.V.Tuple(g.M, l.D, l.Idx), p.S("{COMMENT}") ?? ""); }
            default: if (op.StartsWith("zoom")) Zoom(g, op, p); break;
        }
        return BuildGrid(g.M, g.V, b.S("id"), b.S("view") ?? b.G("state").G("source").G("properties").S("name"), b);
    }

    // formatted reports: a design is the add-in's own ranges (LABEL, NEON_FORMULA, FORMAT, GLOBAL, CHART, IMAGE, ...);
    // a run answers the NEON_FORMULA cells with their values, marked as data cells
    JsonNode? Report(string op, JsonNode? b)
    {
        if (op is "saveReportAndProperties" or "saveAsReportAndProperties") return SaveReport(b.G("layout"), op.StartsWith("saveAs")).Also(o => o["properties"] = b.G("properties")?.DeepClone());
        if (op is not ("designReport" or "run" or "refresh" or "refreshAttachments" or "saveData")) return null;
        var (id, name, model) = Ref(b);
        var it = FindItem(id, name, "executive", model);
        if (it == null) return op == "designReport" ? J.Ui("", model, name, new JsonArray()) : throw new ApiEx(404, $"No report '{name}'");
        var design = Design(it);
        if (op == "saveData") WriteBack(design, b);
        return J.Ui(it.Id, it.Model, it.Name, op == "designReport" ? design : Computed(design));
    }
    JsonArray Design(Item it)
    {
        if (it.Design != null) return (JsonArray)it.Design.DeepClone();
        var a = new JsonArray(); var m = Mod(it.Model, false); var v = it.Layout;
        if (m == null || v == null) return a;
        int nr = v.RowDims.Count, nc = v.ColDims.Count, top = 3 + nc;
        JsonObject R(string type, int r1, int c1, int r2, int c2, IEnumerable<string?> vals, JsonObject? maps = null) => J.Range(type, r1, c1, r2, c2, null, null, vals, maps);
        a.Add(R("LABEL", 1, 1, 1, 1, new[] { it.Name }));
        a.Add(R("FORMAT", 1, 1, 1, 1, Array.Empty<string>(), new JsonObject { ["bold"] = "true" }));
        if (v.Pov.Count > 0) a.Add(R("LABEL", 2, 1, 2, v.Pov.Count, v.Pov.Values));
        for (int j = 0; j < nc; j++) { int k = j; a.Add(R("LABEL", 3 + j, nr + 1, 3 + j, nr + v.Cols.Count, v.Cols.Select(t => t[k]))); }
        a.Add(R("FORMAT", 3, nr + 1, top - 1, nr + v.Cols.Count, Array.Empty<string>(), new JsonObject { ["bold"] = "true" }));
        for (int i = 0; i < nr; i++) { int k = i; a.Add(R("LABEL", top, i + 1, top + v.Rows.Count - 1, i + 1, v.Rows.Select(t => t[k]))); }
        for (int c = 0; c < v.Cols.Count; c++)
        {
            var r = R("NEON_FORMULA", top, nr + 1 + c, top + v.Rows.Count - 1, nr + 1 + c, Array.Empty<string>());
            r["cells"] = new JsonArray(Enumerable.Range(0, v.Rows.Count).Select(ri => (JsonNode?)new JsonObject
            {
                ["type"] = "@Data", ["model"] = m.Name, ["members"] = new JsonObject(m.Dims.Select((d, di) => KeyValuePair.Create(d.Name, (JsonNode?)v.Tuple(m, ri, c)[di]))),
            }).ToArray());
            a.Add(r);
        }
        return (JsonArray)J.Parse(a.ToJsonString())!;
    }
    IEnumerable<(int R, int C, Model M, string[] T)> DataCells(JsonArray design) =>
        design.Where(r => r.S("type") == "NEON_FORMULA").SelectMany(r => r.L("cells").Select((c, k) => (r, c, k))).Where(x => (x.c.S("type") ?? "@Data") == "@Data" && Mod(x.c.S("model"), false) != null)
            .Select(x => { int w = x.r.I("endColumn") - x.r.I("startColumn") + 1; var m = Mod(x.c.S("model"))!; return (x.r.I("startRow") + x.k / w, x.r.I("startColumn") + x.k % w, m, Tuple(m, x.c.G("members"))); });
    JsonArray Computed(JsonArray design)
    {
        var a = new JsonArray(design.Where(r => r.S("type") != "NEON_FORMULA").Select(r => r!.DeepClone()).ToArray());
        foreach (var (r, c, m, t) in DataCells(design)) a.Add(J.Range("FIXED", r, c, r, c, null, m.Name, new[] { J.Fmt(m.Value(t)) }, new JsonObject { ["data"] = true }));
        return a;
    }
    void WriteBack(JsonArray design, JsonNode? b)
    {
        var sent = b.L("ranges").Where(r => r.S("type") is "FIXED" or "DYNAMIC_ROW").ToList();
        foreach (var (r, c, m, t) in DataCells(design))
        {
            var sr = sent.FirstOrDefault(x => x.I("startRow") <= r && r <= x.I("endRow") && x.I("startColumn") <= c && c <= x.I("endColumn"));
            if (sr == null) continue;
            int w = sr.I("endColumn") - sr.I("startColumn") + 1, k = (r - sr.I("startRow")) * w + c - sr.I("startColumn");
            if (J.Num(sr.L("values").ElementAtOrDefault(k)) is double x && J.Fmt(m.Value(t)) != J.Fmt(x)) Write(m, t, x);
        }
    }
    // predict signals: a data cell's last leaf period against the mean of the earlier ones below its period
    JsonObject Signals(JsonNode? b)
    {
        var (id, name, model) = Ref(b);
        var it = FindItem(id, name, "executive", model) ?? throw new ApiEx(404, $"No report '{name}'");
        var design = Design(it); var ranges = Computed(design); var o = b.G("options");
        var rows = J.True(o.G("signalSelectedLines")) ? o.L("rangeSelection").Select(x => (int)(J.Num(x) ?? 0)).ToHashSet() : null;
        foreach (var (r, c, m, t) in DataCells(design).Where(x => rows == null || rows.Contains(x.R)))
        {
            int ti = m.Dims.FindIndex(d => d.Type == "Time");
            var hist = ti < 0 ? new List<double>() : m.Dims[ti].Leaves(t[ti]).Select(l => m.Value(J.With(t, ti, l))).OfType<double>().ToList();
            var info = new JsonObject { ["IsSignal"] = "false" };
            if (hist.Count < 3) info["CellIgnoredReason"] = "InSufficient_History";
            else
            {
                double exp = hist.SkipLast(1).Average(), dev = exp == 0 ? 0 : Math.Abs(hist[^1] - exp) / Math.Abs(exp);
                info["IsSignal"] = (dev > 0.05).ToString(); info["RiskSeverity"] = dev > 0.2 ? "HIGH" : dev > 0.1 ? "MEDIUM" : "LOW"; info["Deviation"] = J.Fmt(dev);
            }
            ranges.Add(J.Range("SIGNAL", r, c, r, c, null, m.Name, Array.Empty<string>(), new JsonObject { ["SignalInfo"] = info }));
        }
        return J.Ui(it.Id, it.Model, it.Name, (JsonArray)J.Parse(ranges.ToJsonString())!);
    }
    JsonObject SaveSnapshot(JsonNode? b, Session s, bool email)
    {
        string? name = b.G("params").S("name"), report = b.G("params").S("reportName");
        if (string.IsNullOrWhiteSpace(name)) throw new ApiEx(412, "Give the snapshot a name");
        var it = new Item { Id = NewId("s"), Name = name, Type = "snapshot", Model = FindItem(b.S("id"), report, "executive", null)?.Model, Design = (JsonArray)J.Parse(b.G("ranges")?.ToJsonString() ?? "[]")! };
        if (email) s.Notes.Add($"Snapshot '{name}' of '{report}' sent to {user.S("email")}"); else items.Add(it);
        return J.Ui(it.Id, it.Model, it.Name, null, email ? "Snapshot sent" : "Snapshot saved");
    }
    JsonObject SaveReport(JsonNode? layout, bool saveAs)
    {
        var ps = layout.G("params"); string? name = saveAs ? ps.S("{NEW_NAME}") : ps.S("{NAME}");
        if (string.IsNullOrWhiteSpace(name)) throw new ApiEx(412, "Give the report a name to save it");
        var ranges = (JsonArray?)layout.G("ranges")?.DeepClone() ?? new JsonArray();
        var it = saveAs ? null : FindItem(layout.S("id"), name, "executive", null);
        if (it == null)
        {
            if (FindItem(null, name, "executive", null) != null) throw new ApiEx(412, $"'{name}' already exists");
            string? model = ranges.SelectMany(r => r.L("cells")).Select(c => c.S("model")).FirstOrDefault(x => Mod(x, false) != null) ?? models[0].Name;
            items.Add(it = new Item { Id = NewId("r"), ParentId = items.FirstOrDefault(i => i.Type == "folder")?.Id ?? "", Name = name, Type = "executive", Model = Mod(model)!.Name });
        }
        foreach (var r in ranges.Where(r => r.S("type") == "FORMAT"))
            foreach (var k in new[] { "background", "color" })
                if (r.G("maps").G(k) is JsonArray rgb && rgb.Count == 3) r["maps"]![k + "_long"] = rgb.Select((x, i) => (int)(J.Num(x) ?? 0) << (8 * i)).Sum();
        it.Design = (JsonArray)J.Parse(ranges.ToJsonString())!;
        return new JsonObject { ["layout"] = J.Ui(it.Id, it.Model, it.Name, Design(it)) };
    }

    Item? FindItem(string? id, string? name, string kind, string? model) =>
        items.FirstOrDefault(i => !string.IsNullOrEmpty(id) && i.Id == id) ?? items.FirstOrDefault(i => J.Eq(i.Type, kind) && J.Eq(i.Name, name) && (model == null || J.Eq(i.Model, model)));
    (string? id, string? name, string? model) Ref(JsonNode? b)
    {
        var sd = b.G("params").G("{SELECTED_DROPDOWNS}");
        return (b.S("id"), b.S("name") ?? sd.S("name") ?? b.G("params").S("{NAME}") ?? b.S("view"), b.G("params").L("models").Select(J.Str).FirstOrDefault() ?? sd.S("model") ?? b.S("model"));
    }
    JsonObject Open(JsonNode? b, string kind)
    {
        var (id, name, model) = Ref(b);
        if (FindItem(id, name, kind, model) is { Layout: not null } it) return BuildGrid(Mod(it.Model)!, it.Layout.Copy(), it.Id, it.Name, b);
        var m = Mod(model, false) ?? (kind == "executive" ? models[0] : throw new ApiEx(412, $"No view '{name}' and no model given"));
        return BuildGrid(m, View.Default(m), "", name ?? "Default", b);
    }
    JsonObject OpenInExcel(JsonNode? b)
    {
        var cell = b.L("values").FirstOrDefault().G("cell") ?? throw new ApiEx(412, "No cell to open");
        var m = Mod(cell.S("model"))!; var t = Tuple(m, cell.G("members")); var v = new View();
        for (int i = 0; i < t.Length; i++) v.Pov[m.Dims[i].Name] = t[i];
        v.RowDims.Add(m.Dims[0].Name); v.Rows.Add(new[] { t[0] });
        if (m.Dims.Count > 1) { v.ColDims.Add(m.Dims[1].Name); v.Cols.Add(new[] { t[1] }); }
        v.Complete(m);
        return BuildGrid(m, v, "", "Default", b);
    }
    JsonObject Properties(JsonNode? b, string kind)
    {
        var (id, name, model) = Ref(b);
        var it = FindItem(id, name, kind, model); var m = Mod(it?.Model ?? model, false) ?? models[0]; var v = it?.Layout ?? View.Default(m);
        var rows = new List<string[]> { new[] { "Name", it?.Name ?? name ?? "" }, new[] { "Model", m.Name }, new[] { "Rows", string.Join(", ", v.RowDims) }, new[] { "Columns", string.Join(", ", v.ColDims) },
            new[] { "POV", string.Join(", ", v.Pov.Select(kv => $"{kv.Key}={kv.Value}")) }, new[] { "Cells", $"{v.Rows.Count * v.Cols.Count}" } };
        return Table(m, it?.Id, "Property", new[] { "Property", "Value" }, rows);
    }
    JsonObject SaveLayout(JsonNode? layout, string kind, bool saveAs)
    {
        var g = Parse(layout) ?? throw new ApiEx(412, "The layout holds no grid");
        var sd = layout.G("params").G("{SELECTED_DROPDOWNS}");
        string? name = (saveAs ? sd.S("newName") ?? layout.G("params").S("{NEW_NAME}") : null) ?? Ref(layout).name;
        if (string.IsNullOrWhiteSpace(name) || J.Eq(name, "Default")) throw new ApiEx(412, "Give the view a name to save it");
        var it = saveAs ? null : FindItem(layout.S("id"), name, kind, g.M.Name);
        if (it == null)
        {
            if (FindItem(null, name, kind, g.M.Name) != null) throw new ApiEx(412, $"'{name}' already exists");
            items.Add(it = new Item { Id = NewId(kind), ParentId = items.FirstOrDefault(i => i.Type == "folder")?.Id ?? "", Name = name, Type = kind, Model = g.M.Name });
        }
        it.Layout = g.V.Copy();
        return new JsonObject { ["layout"] = BuildGrid(g.M, g.V, it.Id, it.Name, layout) };
    }
    JsonObject Rename(JsonNode? b, string kind)
    {
        var (id, name, model) = Ref(b); string? nn = b.G("params").S("newName") ?? b.G("params").S("{NEW_NAME}");
        var it = FindItem(id, name, kind, model) ?? throw new ApiEx(404, $"No {kind} '{name}'");
        if (string.IsNullOrWhiteSpace(nn)) throw new ApiEx(412, "A new name is needed");
        if (items.Any(i => i != it && J.Eq(i.Type, kind) && J.Eq(i.Name, nn) && J.Eq(i.Model, it.Model))) throw new ApiEx(412, $"'{nn}' already exists");
        it.Name = nn;
        return J.Ui(it.Id, it.Model, it.Name, null, $"Renamed to {nn}");
    }
    JsonObject DeleteItem(JsonNode? b, string kind)
    {
        var (id, name, model) = Ref(b);
        var it = FindItem(id, name, kind, model) ?? throw new ApiEx(404, $"No {kind} '{name}'");
        items.Remove(it); favorites.Remove(it.Id);
        return J.Ui(it.Id, it.Model, it.Name, null, $"Deleted {it.Name}");
    }

    Grid? Parse(JsonNode? b)
    {
        var ranges = b.L("ranges").OfType<JsonNode>().ToList();
        var m = Mod(b.S("model") ?? b.G("options").S("model") ?? Ref(b).model ?? b.G("state").G("source").S("model"), false)
            ?? ranges.Select(r => Mod(r.S("model"), false)).FirstOrDefault(x => x != null);
        if (m == null) return null;
        var g = new Grid { M = m };
        var rows = ranges.Where(r => r.S("type") == "DYNAMIC_ROW" && m.D(r.S("dimension")) != null).OrderBy(r => r.I("startColumn")).ToList();
        var cols = ranges.Where(r => r.S("type") == "DYNAMIC_COLUMN" && m.D(r.S("dimension")) != null).OrderBy(r => r.I("startRow")).ToList();
        if (rows.Count == 0 || cols.Count == 0) return null;
        foreach (var r in ranges.Where(r => r.S("type") == "FIXED" && m.D(r.S("dimension")) != null))
        {
            var d = m.D(r.S("dimension"))!; g.V.Pov[d.Name] = Resolve(m, d, J.Str(r.L("values").FirstOrDefault()));
            g.PovCells.Add((r.I("startRow"), r.I("startColumn"), d.Name));
        }
        ReadAxis(m, rows, g.V.RowDims, g.V.Rows, g.Rh, true);
        ReadAxis(m, cols, g.V.ColDims, g.V.Cols, g.Ch, false);
        g.Data = ranges.FirstOrDefault(r => r.S("type") == "DYNAMIC_GRID");
        g.V.Complete(m);
        return g;
    }
    void ReadAxis(Model m, List<JsonNode> rs, List<string> dims, List<string[]> tuples, List<Head> heads, bool row)
    {
        int n = rs.Max(r => r.L("values").Count);
        var axis = rs.Select(r => (d: m.D(r.S("dimension"))!, vals: r.L("values"))).ToList();
        foreach (var r in rs) heads.Add(new Head(r.I(row ? "startColumn" : "startRow"), r.I(row ? "startRow" : "startColumn"), n));
        dims.AddRange(axis.Select(a => a.d.Name));
        for (int k = 0; k < n; k++)
            tuples.Add(axis.Select((a, j) => k < a.vals.Count && !string.IsNullOrWhiteSpace(J.Str(a.vals[k])) ? Resolve(m, a.d, J.Str(a.vals[k])) : k > 0 ? tuples[k - 1][j] : a.d.Root).ToArray());
    }
    static Loc Locate(Grid g, int r, int c)
    {
        for (int i = 0; i < g.Rh.Count; i++) if (g.Rh[i].Fixed == c && r >= g.Rh[i].Start && r < g.Rh[i].Start + g.Rh[i].Count) return new("row", i, r - g.Rh[i].Start);
        for (int j = 0; j < g.Ch.Count; j++) if (g.Ch[j].Fixed == r && c >= g.Ch[j].Start && c < g.Ch[j].Start + g.Ch[j].Count) return new("col", j, c - g.Ch[j].Start);
        foreach (var pc in g.PovCells) if (pc.R == r && pc.C == c) return new("pov", Dim: pc.Dim);
        int ri = r - g.Rh[0].Start, ci = c - g.Ch[0].Start;
        return ri >= 0 && ri < g.V.Rows.Count && ci >= 0 && ci < g.V.Cols.Count && c > g.Rh.Max(h => h.Fixed) && r > g.Ch.Max(h => h.Fixed) ? new("data", ri, ci) : new("none");
    }
    static Loc DataCell(Grid g, JsonNode? cell)
    {
        var l = Locate(g, cell.I("R"), cell.I("C"));
        return l.Kind == "data" ? l : throw new ApiEx(412, "Select a data cell of the grid");
    }

    JsonObject BuildGrid(Model m, View v, string? id, string? name, JsonNode? req)
    {
        var ro = req.G("options").G("runtimeDisplayOptions"); v = Suppress(m, v, ro);
        var ranges = new JsonArray(); int col = 1;
        foreach (var (dn, mem) in v.Pov)
        {
            ranges.Add(J.Range("FIXED", 1, col, 1, col, dn, m.Name, new[] { mem }));
            // the POV cell's in-cell dropdown: the member selector of its dimension, the member as its selection
            ranges.Add(J.Range("DROPDOWN", 1, col, 1, col, null, m.Name, new[] { mem }, new JsonObject { ["type"] = "member", ["model"] = m.Name, ["dimension"] = dn, ["display"] = "code", ["selection"] = new JsonArray(new JsonObject { ["member"] = mem, ["rootId"] = m.D(dn)?.RootOf(mem), ["isMember"] = true }) }));
            col++;
        }
        int hr = v.Pov.Count > 0 ? 3 : 1, nr = v.RowDims.Count, nc = v.ColDims.Count, top = hr + nc, rows = v.Rows.Count, cols = v.Cols.Count;
        // the row and column member cells' in-cell dropdowns: the flat list of their dimension's members
        for (int j = 0; j < nc; j++)
        {
            int k = j; var d = m.D(v.ColDims[j])!;
            ranges.Add(J.Range("DYNAMIC_COLUMN", hr + j, nr + 1, hr + j, nr + cols, v.ColDims[j], m.Name, v.Cols.Select(t => t[k])));
            ranges.Add(J.Range("DROPDOWN", hr + j, nr + 1, hr + j, nr + cols, null, m.Name, d.All));
        }
        for (int i = 0; i < nr; i++)
        {
            int k = i; var d = m.D(v.RowDims[i])!;
            ranges.Add(J.Range("DYNAMIC_ROW", top, i + 1, top + rows - 1, i + 1, d.Name, m.Name, v.Rows.Select(t => t[k]), null, "grid"));
            ranges.Add(J.Range("DROPDOWN", top, i + 1, top + rows - 1, i + 1, null, m.Name, d.All));
            ranges.Add(J.Range("FORMAT", top, i + 1, top + rows - 1, i + 1, null, m.Name, Array.Empty<string>(), new JsonObject { ["indent"] = new JsonArray(v.Rows.Select(t => (JsonNode?)(d.Ancestors(t[k]).Count + 1)).ToArray()) }));
        }
        var vals = new List<string>(); var notes = new List<(int, int, Comment)>();
        for (int r = 0; r < rows; r++)
            for (int c = 0; c < cols; c++)
            {
                var t = v.Tuple(m, r, c); vals.Add(J.Fmt(m.Value(t)));
                var key = m.Name + "|" + Model.Key(t);
                if (comments.LastOrDefault(x => x.Key == key) is Comment cm) notes.Add((top + r, nr + 1 + c, cm));
            }
        ranges.Add(J.Range("DYNAMIC_GRID", top, nr + 1, top + rows - 1, nr + cols, null, m.Name, vals));
        ranges.Add(J.Range("FORMAT", hr, nr + 1, top - 1, nr + cols, null, m.Name, Array.Empty<string>(), new JsonObject { ["bold"] = "true" }));
        // a commented cell: its note, and the thread the comments pane lists (an ATTACHMENT with the comment's id and summary)
        foreach (var (r, c, cm) in notes)
        {
            ranges.Add(J.Range("COMMENT", r, c, r, c, null, m.Name, new[] { cm.Text }));
            ranges.Add(J.Range("ATTACHMENT", r, c, r, c, null, m.Name, Array.Empty<string>(), new JsonObject { ["commentsInfo"] = new JsonObject { ["id"] = cm.Id, ["summary"] = cm.Text } }));
        }
        Display(m, ranges, ro, top + rows - 1, nr + cols);
        var opts = req.G("options")?.DeepClone() as JsonObject ?? new JsonObject();
        opts["model"] = m.Name; opts["display"] ??= "code"; opts["enableComments"] ??= J.True(user.G("settings").G("enableComments")); opts["enableDataCellTracking"] ??= J.True(user.G("settings").G("enableDataCellTracking"));
        var state = new JsonObject { ["source"] = new JsonObject { ["viewId"] = id ?? "", ["model"] = m.Name, ["options"] = new JsonObject { ["suppressRows"] = "1" }, ["properties"] = new JsonObject { ["name"] = name ?? "" } } };
        return J.Ui(id ?? "", m.Name, name, ranges, $"{rows} rows x {cols} columns", opts, state);
    }
    // the display options a refresh sends (options.runtimeDisplayOptions): suppressRows/suppressColumns "2" zeros, "3" blanks, "4" both;
    // displayOption "2" labels instead of codes; indent "False" no indent; width a column width (-1 autofit)
    static View Suppress(Model m, View v, JsonNode? ro)
    {
        static bool Drop(string? o, IEnumerable<double?> xs) => o switch { "2" => xs.All(x => x == 0), "3" => xs.All(x => x == null), "4" => xs.All(x => x is null or 0), _ => false };
        var s = v.Copy();
        var rows = Enumerable.Range(0, v.Rows.Count).Where(r => !Drop(ro.S("suppressRows"), Enumerable.Range(0, v.Cols.Count).Select(c => m.Value(v.Tuple(m, r, c))))).ToList();
        var cols = Enumerable.Range(0, v.Cols.Count).Where(c => !Drop(ro.S("suppressColumns"), Enumerable.Range(0, v.Rows.Count).Select(r => m.Value(v.Tuple(m, r, c))))).ToList();
        if (rows.Count > 0) s.Rows = rows.Select(r => v.Rows[r]).ToList();
        if (cols.Count > 0) s.Cols = cols.Select(c => v.Cols[c]).ToList();
        return s;
    }
    static void Display(Model m, JsonArray ranges, JsonNode? ro, int lastRow, int lastCol)
    {
        foreach (var r in ranges.OfType<JsonObject>().ToList())
        {
            bool format = r.S("type") == "FORMAT";
            if (J.Eq(ro.S("displayOption"), "2") && !format && m.D(r.S("dimension")) is Dim d) r["values"] = J.Arr(r.L("values").Select(J.Str).Select(x => x != null && d.Labels.TryGetValue(x, out var l) ? l : x));
            if (J.Eq(ro.S("indent"), "False") && format && r.G("maps").G("indent") is JsonArray a) r["maps"]!["indent"] = new JsonArray(a.Select(_ => (JsonNode?)0).ToArray());
        }
        if (ro.S("width") is string w) ranges.Add(J.Range("FORMAT", 1, 1, lastRow, lastCol, null, m.Name, Array.Empty<string>(), new JsonObject { ["width"] = w }));
    }
    static JsonObject Table(Model? m, string? id, string title, IList<string> head, List<string[]> rows)
    {
        var ranges = new JsonArray { J.Range("DYNAMIC_COLUMN", 1, 1, 1, head.Count, title, m?.Name, head) };
        if (rows.Count > 0) ranges.Add(J.Range("DYNAMIC_GRID", 2, 1, rows.Count + 1, head.Count, null, m?.Name, rows.SelectMany(r => r)));
        return J.Ui(id, m?.Name, title, ranges, $"{rows.Count} rows");
    }

    void Save(Grid g, JsonNode? b)
    {
        var edits = new List<(int R, int C, string? V)>();
        foreach (var c in b.L("dirtyCells")) edits.Add((c.I("R"), c.I("C"), J.Str(c.G("Value"))));
        if (edits.Count == 0 && g.Data is JsonNode d)
        {
            var vals = d.L("values"); int w = Math.Max(1, d.I("endColumn") - d.I("startColumn") + 1);
            for (int k = 0; k < vals.Count; k++) edits.Add((d.I("startRow") + k / w, d.I("startColumn") + k % w, J.Str(vals[k])));
        }
        var writes = new List<(string[] t, double x)>();
        foreach (var (r, c, s) in edits)
        {
            var l = Locate(g, r, c);
            if (l.Kind != "data" || !double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var x)) continue;
            var t = g.V.Tuple(g.M, l.D, l.Idx);
            if (J.Fmt(g.M.Value(t)) != J.Fmt(x)) writes.Add((t, x));
        }
        foreach (var (t, x) in writes) Write(g.M, t, x);
    }
    void Zoom(Grid g, string op, JsonNode? p)
    {
        var l = Locate(g, p.G("{SELECTED_CELL}").I("R"), p.G("{SELECTED_CELL}").I("C"));
        if (l.Kind is not ("row" or "col")) throw new ApiEx(412, "Select a row or column member to zoom");
        var (dims, T) = l.Kind == "row" ? (g.V.RowDims, g.V.Rows) : (g.V.ColDims, g.V.Cols);
        var d = g.M.D(dims[l.D])!; int di = g.M.Dims.IndexOf(d), k = l.D; string mem = T[l.Idx][k];
        var zo = p.G("zoomOptions");
        string type = zo.S("zoomType") ?? op switch { "zoomInBottom" => "leaves", "zoomInAll" => "descendants", "zoomInDataLeafLevels" => "data", "zoomOut" => "parent", _ => "children" };
        string keep = zo.S("parentRetention") ?? "top";
        IEnumerable<string[]> res;
        if (type is "parent" or "root")
        {
            var up = type == "root" ? d.RootOf(mem) : d.Parent.GetValueOrDefault(mem);
            if (up == null) return;
            res = T.Select(t => d.Under(t[k], up) ? J.With(t, k, up) : t);
        }
        else
        {
            var kids = (type switch
            {
                "descendants" => d.Desc(mem), "leaves" => d.Leaves(mem), "data" => d.Leaves(mem).Where(x => g.M.Cells.Keys.Any(key => J.Eq(key.Split('|')[di], x))), _ => d.Children(mem),
            }).Where(x => !J.Eq(x, mem)).ToList();
            if (kids.Count == 0) return;
            res = T.SelectMany(t => !J.Eq(t[k], mem) ? new[] { t } : (keep == "top" ? new[] { t } : Array.Empty<string[]>()).Concat(kids.Select(x => J.With(t, k, x))).Concat(keep == "bottom" ? new[] { t } : Array.Empty<string[]>()));
        }
        var list = res.DistinctBy(Model.Key).ToList(); T.Clear(); T.AddRange(list);
    }
    void Keep(Grid g, JsonNode? p, bool keep)
    {
        var sel = new List<(bool Row, int D, string M)>();
        foreach (var c in p.L("{MULTIPLE_SELECTED_CELLS}"))
        {
            var l = Locate(g, c.I("R"), c.I("C"));
            if (l.Kind == "row") sel.Add((true, l.D, g.V.Rows[l.Idx][l.D]));
            else if (l.Kind == "col") sel.Add((false, l.D, g.V.Cols[l.Idx][l.D]));
            else if (l.Kind == "data") sel.Add((true, g.V.RowDims.Count - 1, g.V.Rows[l.D][^1]));
        }
        if (sel.Count == 0) throw new ApiEx(412, "Select row or column members");
        foreach (var grp in sel.GroupBy(s => (s.Row, s.D)))
        {
            var T = grp.Key.Row ? g.V.Rows : g.V.Cols; var set = grp.Select(x => x.M).ToHashSet(J.CI);
            var res = T.Where(t => set.Contains(t[grp.Key.D]) == keep).ToList();
            if (res.Count == 0) throw new ApiEx(412, "At least one member has to stay on each axis");
            T.Clear(); T.AddRange(res);
        }
    }
    void Pivot(Grid g, JsonNode? p)
    {
        var v = g.V; var src = p.G("{DRAGGED_CELL}") ?? p.G("{SELECTED_CELL}"); var dst = p.G("{DROPPED_CELL}");
        var a = src == null ? new Loc("none") : Locate(g, src.I("R"), src.I("C")); var to = dst == null ? null : Locate(g, dst.I("R"), dst.I("C"));
        string? ax = p.S("{AXIS}"); bool toPage = J.Eq(ax, "Page"), across = a.Kind == "row" ? J.Eq(ax, "Column") : a.Kind == "col" && J.Eq(ax, "Row"); // ribbon Pivot Page/Row/Column
        if (a.Kind == "pov")
        {
            bool toCols = to?.Kind == "col" || (p.S("{AXIS}")?.StartsWith("col", StringComparison.OrdinalIgnoreCase) ?? false);
            var (dims, T) = toCols ? (v.ColDims, v.Cols) : (v.RowDims, v.Rows); var mem = v.Pov[a.Dim!];
            v.Pov.Remove(a.Dim!); dims.Add(a.Dim!);
            for (int i = 0; i < T.Count; i++) T[i] = T[i].Append(mem).ToArray();
        }
        else if ((to?.Kind == "pov" || toPage) && a.Kind is "row" or "col")
        {
            var (dims, T) = a.Kind == "row" ? (v.RowDims, v.Rows) : (v.ColDims, v.Cols);
            if (dims.Count < 2) throw new ApiEx(412, "An axis keeps at least one dimension");
            v.Pov[dims[a.D]] = T[a.Idx][a.D]; dims.RemoveAt(a.D);
            var res = T.Select(t => t.Where((_, i) => i != a.D).ToArray()).DistinctBy(Model.Key).ToList(); T.Clear(); T.AddRange(res);
        }
        else if (across && (a.Kind == "row" ? v.RowDims : v.ColDims).Count > 1)
        {
            var (dims, T, odims, OT) = a.Kind == "row" ? (v.RowDims, v.Rows, v.ColDims, v.Cols) : (v.ColDims, v.Cols, v.RowDims, v.Rows);
            var mems = T.Select(t => t[a.D]).Distinct(J.CI).ToList(); odims.Add(dims[a.D]); dims.RemoveAt(a.D);
            var res = T.Select(t => t.Where((_, i) => i != a.D).ToArray()).DistinctBy(Model.Key).ToList(); T.Clear(); T.AddRange(res);
            var cross = OT.SelectMany(t => mems.Select(x => t.Append(x).ToArray())).ToList(); OT.Clear(); OT.AddRange(cross);
        }
        else { (v.RowDims, v.ColDims) = (v.ColDims, v.RowDims); (v.Rows, v.Cols) = (v.Cols, v.Rows); }
    }
    // a drill-through lists the leaf cells under the selected data cell as a grid with every dimension on the rows: a member
    // column (DYNAMIC_ROW) per dimension beside the values; a refresh reads the members back and answers their values now
    JsonObject Drill(Grid g, JsonNode? p)
    {
        var l = p.L("{MULTIPLE_SELECTED_CELLS}").Append(p.G("{SELECTED_CELL}")).Where(c => c != null).Select(c => Locate(g, c.I("R"), c.I("C"))).FirstOrDefault(x => x.Kind == "data")
            ?? throw new ApiEx(412, "Select a data cell to drill through");
        var m = g.M; var t = g.V.Tuple(m, l.D, l.Idx);
        return DrillTable(m, NewId("dt"), m.LeafTuples(t).Where(x => m.Value(x) != null).Take(500).ToList());
    }
    JsonObject DrillRefresh(JsonNode? b)
    {
        var m = Mod(b.S("model"))!;
        var cols = m.Dims.Select(d => b.L("ranges").First(r => r.S("type") == "DYNAMIC_ROW" && J.Eq(r.S("dimension"), d.Name)).L("values").Select(v => d.Member(J.Str(v))).ToList()).ToList();
        return DrillTable(m, b.S("id"), Enumerable.Range(0, cols[0].Count).Select(i => cols.Select(c => c[i]).ToArray()).ToList());
    }
    static JsonObject DrillTable(Model m, string? id, List<string[]> rows)
    {
        int n = m.Dims.Count;
        var ranges = new JsonArray { J.Range("FIXED", 1, 1, 1, n, null, m.Name, m.Dims.Select(d => d.Name)), J.Range("DYNAMIC_COLUMN", 1, n + 1, 1, n + 1, "Value", m.Name, new[] { "Value" }) };
        for (int i = 0; i < n && rows.Count > 0; i++) { int k = i; ranges.Add(J.Range("DYNAMIC_ROW", 2, i + 1, rows.Count + 1, i + 1, m.Dims[i].Name, m.Name, rows.Select(r => r[k]))); }
        if (rows.Count > 0) ranges.Add(J.Range("DYNAMIC_GRID", 2, n + 1, rows.Count + 1, n + 1, null, m.Name, rows.Select(r => J.Fmt(m.Value(r)))));
        return J.Ui(id, m.Name, "Drill Through", ranges, $"{rows.Count} rows");
    }

    // repository
    static string Kind(string? t) => J.Eq(t, "EsmView") ? "esmView" : J.Eq(t, "Executive") ? "executive" : J.Eq(t, "Snapshot") ? "snapshot" : "adhoc";
    JsonArray ReportList(JsonNode? b, bool design)
    {
        string type = b.S("{TYPE}") ?? "Adhoc", kind = Kind(type); string? model = b.S("{MODEL}");
        JsonObject RO(string id, string name, string? m, string? flag)
        {
            var ps = new JsonObject { ["models"] = J.Arr(m == null ? Array.Empty<string>() : new[] { m }) };
            if (flag != null) ps[flag] = true;
            return new JsonObject { ["id"] = id, ["name"] = name, ["type"] = type, ["params"] = ps, ["createdOn"] = items.FirstOrDefault(i => i.Id == id)?.CreatedOn, ["createdBy"] = user.S("username") };
        }
        var list = items.Where(i => i.Type == kind && (model == null || J.Eq(i.Model, model))).OrderBy(i => i.Name).Select(i => RO(i.Id, i.Name, i.Model, null)).ToList();
        if (design) list.Insert(0, RO("", kind == "executive" ? "New Report" : "New View", model, "isNew"));
        else if (J.True(b.G("{DEFAULT}"))) list.Insert(0, RO("", "Default", model, "isDefault"));
        else if (kind == "executive")
        {
            list.Insert(0, RO("", "Select Report", model, "isSelect"));
            list.AddRange(items.Where(i => i.Type == "snapshot").Select(i => RO(i.Id, i.Name, i.Model, null).Also(o => o["type"] = "Snapshot")));
        }
        return new JsonArray(list.Select(x => (JsonNode?)x).ToArray());
    }
    bool Visible(Item i, string? rt) => i.Type == "folder" || (J.Eq(rt, "adhoc") ? i.Type is "adhoc" or "esmView" : string.IsNullOrEmpty(rt) || J.Eq(i.Type, rt));
    JsonObject Tree(Item i, string? rt, string? parent = null)
    {
        bool folder = i.Type == "folder", fav = favorites.Contains(i.Id);
        return new JsonObject
        {
            ["id"] = i.Id, ["artifactId"] = i.Id, ["parentId"] = parent ?? i.ParentId, ["name"] = i.Name, ["type"] = i.Type, ["hasChildren"] = folder && items.Any(c => c.ParentId == i.Id && Visible(c, rt)),
            ["attributes"] = new JsonObject
            {
                ["isFavorite"] = fav, ["canFavorite"] = !folder && !fav, ["canUnfavorite"] = fav, ["canRename"] = true, ["canDelete"] = true, ["isFolderEditable"] = folder, ["isSelectable"] = !folder,
                ["isSubFolderCreatable"] = folder, ["isDraggable"] = true, ["isDroppable"] = folder, ["isEsmArtifact"] = i.Type == "esmView", ["models"] = J.Arr(i.Model == null ? Array.Empty<string>() : new[] { i.Model }),
            },
        };
    }
    IEnumerable<Item> Below(string id) => items.Where(i => i.ParentId == id).SelectMany(i => Below(i.Id).Prepend(i));
    Item Get(string? id) => items.FirstOrDefault(i => i.Id == id) ?? throw new ApiEx(404, $"No repository item '{id}'");
    JsonNode Cabinet(string op, JsonNode? b)
    {
        string? rt = b.S("repositoryType"), parent = b.S("parentId") ?? "";
        JsonArray Many(IEnumerable<JsonObject> xs) => new(xs.Select(x => (JsonNode?)x).ToArray());
        IEnumerable<Item> Sorted(IEnumerable<Item> xs) => xs.Where(i => Visible(i, rt)).OrderBy(i => i.Type != "folder").ThenBy(i => i.Name);
        switch (op)
        {
            case "getItems":
                if (parent == "favorites") return Many(Sorted(items.Where(i => favorites.Contains(i.Id))).Select(i => Tree(i, rt, "favorites")));
                var kids = Sorted(items.Where(i => i.ParentId == parent)).Select(i => Tree(i, rt));
                return Many(parent != "" ? kids : kids.Prepend(new JsonObject { ["id"] = "favorites", ["artifactId"] = "favorites", ["parentId"] = "", ["name"] = "Favorites", ["type"] = "favorite", ["hasChildren"] = favorites.Count > 0, ["attributes"] = new JsonObject() }));
            case "getHierarchy": return Many(Sorted(Below(parent)).Select(i => Tree(i, rt)));
            case "searchItems":
                string q = b.S("search") ?? ""; bool exact = J.Eq(b.S("filter"), "exact"), byId = J.True(b.G("searchById")) || J.True(b.G("searchByArtifactId"));
                if (byId && q == "favorites") return Many(new[] { new JsonObject { ["id"] = q, ["lineage"] = new JsonArray() } });
                return Many(Sorted(items).Where(i => byId ? i.Id == q : exact ? J.Eq(i.Name, q) : i.Name.Contains(q, StringComparison.OrdinalIgnoreCase)).Select(i => new JsonObject
                {
                    ["id"] = i.Id, ["lineage"] = new JsonArray(Lineage(i).Select(a => (JsonNode?)new JsonObject { ["id"] = a, ["lineage"] = null }).ToArray()),
                }));
            case "addFolder":
                if (parent != "" && Get(parent).Type != "folder") throw new ApiEx(412, "Folders go inside folders");
                var f = new Item { Id = NewId("f"), ParentId = parent, Name = b.S("name") ?? "New Folder", Type = b.S("type") ?? "folder" };
                items.Add(f); return Tree(f, rt);
            case "moveItem":
                var it = Get(b.S("sourceId")); string target = b.S("targetId") ?? "";
                if (target != "" && (Get(target).Type != "folder" || target == it.Id || Below(it.Id).Any(x => x.Id == target))) throw new ApiEx(412, "Items move into another folder only");
                it.ParentId = target; return Tree(it, rt);
            case "renameFolder": var rn = Get(b.S("sourceId")); rn.Name = b.S("name") ?? rn.Name; return Tree(rn, rt);
            case "deleteFolder":
                var del = Get(b.S("sourceId")); var gone = Below(del.Id).Prepend(del).ToList();
                items.RemoveAll(gone.Contains); favorites.ExceptWith(gone.Select(x => x.Id)); return Tree(del, rt);
            case "addFavorite": case "removeFavorite":
                // an added favourite comes back as its shortcut in the Favorites container, a removed one from its own folder
                var fi = Get(b.S("sourceId")); if (op == "addFavorite") favorites.Add(fi.Id); else favorites.Remove(fi.Id); return Tree(fi, rt, op == "addFavorite" ? "favorites" : null);
        }
        return Generic("POST", "ui/fileCabinet/" + op, b);
    }
    List<string> Lineage(Item i) { var l = new List<string>(); while (items.FirstOrDefault(x => x.Id == i.ParentId) is Item p) { l.Add(p.Id); i = p; } return l; }

    // calc scripts, files, model export/import
    JsonObject OpenScript(JsonNode? b)
    {
        var (id, name, model) = Ref(b);
        var it = FindItem(id, name, "calcscript", model) ?? throw new ApiEx(404, $"No calculation '{name}'");
        var lines = (it.Script ?? "").Split('\n').Select(x => new[] { x.TrimEnd() }).ToList();
        var ui = J.Ui(it.Id, Mod(it.Model, false)?.Name, it.Name, FloatingRanges(new[] { "Script" }, lines, it.Id), $"{lines.Count} rows");
        ui["params"] = new JsonObject { ["name"] = it.Name, ["model"] = it.Model, ["script"] = it.Script };
        return ui;
    }
    // the calculation sheet lists the scripts; an opened script (its id) is refreshed, saved (its lines) and deleted itself
    JsonNode CalcScript(string verb, JsonNode? b)
    {
        var it = items.FirstOrDefault(i => i.Type == "calcscript" && i.Id == b.S("id"));
        if (it == null) return Screen("ui/calcScript", verb, b);
        if (verb == "delete") return DeleteItem(b, "calcscript");
        if (verb == "save") it.Script = string.Join("\n", PostedRows("ui/calcScript", b).Select(r => r[2])).Trim();
        return OpenScript(b);
    }
    // a calculation's parameters: the members that its selected lines (sheet rows from 2: an opened script's lines, or the
    // scripts of the calculation sheet's rows) name, each with the lines that use it
    JsonArray Parameters(JsonNode? b)
    {
        var it = items.FirstOrDefault(i => i.Type == "calcscript" && i.Id == b.S("id")); var ps = new List<JsonObject>();
        var rows = PostedRows("ui/calcScript", b).Select(r => it == null ? r : new[] { it.Model ?? "", it.Name, r[2] }).ToList();
        foreach (int row in b.G("params").L("selection").Select(x => (int)(J.Num(x) ?? 0)).Where(x => x >= 2 && x - 2 < rows.Count))
            foreach (var (line, i) in rows[row - 2][2].Split('\n').Select((l, i) => (l.Trim(), i)))
                if (CopyLine.Match(line) is { Success: true } cp && Mod(rows[row - 2][0], false) is Model m && m.D(cp.Groups[1].Value) is Dim d)
                    foreach (var x in new[] { cp.Groups[2].Value, cp.Groups[3].Value })
                    {
                        var o = ps.FirstOrDefault(o => o.S("name") == x) ?? new JsonObject { ["name"] = x, ["model"] = m.Name, ["dimension"] = d.Name, ["filter"] = "member", ["value"] = Resolve(m, d, x), ["dependencies"] = new JsonArray() }.Also(ps.Add);
                        o["dependencies"]!.AsArray().Add(new JsonObject { ["lineNumber"] = (it == null ? 0 : row - 2) + i + 1, ["name"] = line, ["calcArtefactName"] = rows[row - 2][1] });
                    }
        return new JsonArray(ps.Select(o => (JsonNode?)o).ToArray());
    }
    // schedules of calc scripts: read and written from the script's own sheet or from the schedule management sheet,
    // whose lines (sheet rows from 2) are the scheduled scripts; a new schedule alerts the signed-in user's e-mail
    readonly Dictionary<string, JsonNode> schedules = new();
    List<Item> Scheduled() => items.Where(i => schedules.ContainsKey(i.Id)).OrderBy(i => i.Name).ToList();
    List<Item> SelectedSchedules(JsonNode? b) => b.G("params").L("selection").Select(r => Scheduled().ElementAtOrDefault((int)(J.Num(r) ?? 0) - 2)).OfType<Item>().ToList();
    JsonNode Schedule(string op, JsonNode? b)
    {
        bool manager = op.StartsWith("ui/scheduleManager/");
        var its = manager ? SelectedSchedules(b) : new List<Item> { FindItem(Ref(b).id, Ref(b).name, "calcscript", Ref(b).model) ?? throw new ApiEx(404, "Open a calculation to schedule it") };
        if (manager && its.Count == 0 && !op.EndsWith("/get") && !op.EndsWith("/refresh") && !op.EndsWith("/save")) throw new ApiEx(412, "Select the lines of the schedules");
        if (op.EndsWith("/getschedmetadata"))
            return schedules.TryGetValue(its[0].Id, out var sc) ? sc.DeepClone() : new JsonObject
            {
                ["frequency"] = "Daily", ["every"] = 1, ["daysOfWeek"] = new JsonArray(), ["dates"] = new JsonArray(),
                ["notifications"] = new JsonArray(new JsonObject { ["email"] = user.S("email"), ["name"] = user.S("username"), ["success"] = false, ["failure"] = false }),
            };
        if (op.EndsWith("/updateschedmetadata"))
        {
            var sc = b.G("params").G("schedule") ?? throw new ApiEx(412, "No schedule in the request");
            foreach (var it in its) schedules[it.Id] = sc.DeepClone();
            if (!manager) return OpenScript(b).Also(o => o["status"]!["message"] = $"Schedule of '{its[0].Name}' saved");
        }
        if (op.EndsWith("/delete")) foreach (var it in its) schedules.Remove(it.Id);
        var head = new[] { "Calculation", "Model", "Frequency", "Days", "Time", "Start", "End", "Alerts" };
        var rows = Scheduled().Select(i => (i, sc: schedules[i.Id])).Select(x => new[]
        {
            x.i.Name, x.i.Model ?? "", x.sc.S("frequency") ?? "", string.Join(",", x.sc.L("daysOfWeek").Concat(x.sc.L("dates")).Select(J.Str)), x.sc.S("scheduleTime") ?? "",
            x.sc.S("startDate") ?? "", x.sc.S("endDate") ?? "", string.Join(",", x.sc.L("notifications").Where(n => J.True(n.G("success")) || J.True(n.G("failure"))).Select(n => n.S("email"))),
        }).ToList();
        return J.Ui("scheduleManager", null, "Schedules", FloatingRanges(head, rows, "scheduleManager"), $"{rows.Count} rows");
    }
    // tasks: download requests wait in the queue until cancelled, calculation runs finish at once; the task sheet and the
    // request status sheet list them, and a cancel takes the selected lines (sheet rows from 2)
    readonly List<string[]> tasks = new();
    JsonNode Tasks(string op, JsonNode? b, Session s)
    {
        if (op.StartsWith("ui/download/"))
        {
            string what = op.EndsWith("/data") ? "Data download" : "Metadata download";
            tasks.Add(new[] { NewId("task"), what, s.User, "Queued", DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm") });
            s.Notes.Add($"{what} request queued");
            return J.Ui(tasks[^1][0], null, what, null, $"{what} request queued");
        }
        if (op == "ui/executor/cancel")
            foreach (var t in b.G("params").L("selection").Select(r => tasks.ElementAtOrDefault((int)(J.Num(r) ?? 0) - 2)).OfType<string[]>())
                t[3] = t[3] == "Queued" ? "Cancelled" : throw new ApiEx(412, $"Task {t[0]} is {t[3]} and cannot be cancelled");
        return J.Ui("tasks", null, "Tasks", FloatingRanges(new[] { "Task", "Request", "User", "Status", "Submitted" }, tasks, "tasks"), $"{tasks.Count} tasks");
    }
    static readonly Regex CopyLine = new(@"^COPY\s+(.+?)\s+(.+?)\s*->\s*(.+)$", RegexOptions.IgnoreCase);
    JsonObject RunScript(JsonNode? b, Session s)
    {
        var (id, name, model) = Ref(b);
        var it = FindItem(id, name, "calcscript", model) ?? throw new ApiEx(404, $"No calculation '{name}'");
        var m = Mod(it.Model)!; int n = 0;
        foreach (var line in (it.Script ?? "").Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            var cp = CopyLine.Match(line);
            if (!cp.Success) throw new ApiEx(412, $"Cannot run '{line}'");
            var d = m.D(cp.Groups[1].Value) ?? throw new ApiEx(412, $"No dimension '{cp.Groups[1].Value}'"); int di = m.Dims.IndexOf(d);
            string from = d.Member(cp.Groups[2].Value), to = d.Member(cp.Groups[3].Value);
            foreach (var c in m.Cells.Where(c => J.Eq(c.Key.Split('|')[di], from)).ToList()) { Put(m, J.With(c.Key.Split('|'), di, to), c.Value); n++; }
        }
        s.Notes.Add($"Calculation '{it.Name}' finished: {n} cells written");
        tasks.Add(new[] { NewId("task"), $"Calculation {it.Name}", s.User, "Completed", DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm") });
        return J.Ui(it.Id, m.Name, it.Name, null, $"{n} cells written");
    }
    JsonNode Upload(string p, IFormCollection? form, HttpContext ctx)
    {
        var file = form?.Files.FirstOrDefault() ?? throw new ApiEx(412, "No file in the request");
        using var ms = new MemoryStream(); file.CopyTo(ms); var bytes = ms.ToArray();
        if (p == "file/upload")
        {
            string id = form["documentId"].ToString() is { Length: > 0 } x ? x : NewId("doc");
            var it = items.FirstOrDefault(i => i.Id == id);
            if (it == null) items.Add(it = new Item { Id = id, Name = file.FileName, Type = form["repositoryType"].ToString() is { Length: > 0 } t ? t : "file" });
            // a stored document keeps its file's extension and gets a new change id with each upload
            it.Bytes = bytes; it.Ext = Path.GetExtension(file.FileName).TrimStart('.'); it.ChangeId = NewId("change");
            ctx.Response.Headers["X-IXBELOR-changeId"] = it.ChangeId;
            return new JsonObject { ["id"] = it.Id, ["name"] = it.Name, ["size"] = bytes.Length, ["changeId"] = form["changeId"].ToString() };
        }
        var m = Mod(form!["model"].ToString())!; char sep = form["separator"].ToString() is { Length: > 0 } sp ? sp[0] : ',';
        int ok = 0, bad = 0;
        foreach (var line in Encoding.UTF8.GetString(bytes).Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Skip(J.Eq(form["header"].ToString(), "true") ? 1 : 0))
        {
            var f = line.Split(sep).Select(x => x.Trim().Trim('"')).ToArray();
            try
            {
                if (f.Length != m.Dims.Count + 1 || !double.TryParse(f[^1], NumberStyles.Float, CultureInfo.InvariantCulture, out var v)) throw new ApiEx(412, "bad row");
                var t = m.Dims.Select((d, i) => d.Member(f[i])).ToArray();
                if (t.Select((x, i) => m.Dims[i].Leaf(x)).All(y => y)) { Put(m, t, v); ok++; } else bad++;
            }
            catch (ApiEx) { bad++; }
        }
        return new JsonObject { ["status"] = bad == 0, ["message"] = $"Loaded {ok} rows into {m.Name}, rejected {bad}" };
    }
    byte[] Export(string model, IQueryCollection q, Session s)
    {
        var m = Mod(model)!; string opt = q["includeData"].ToString() + q["option"].ToString();
        bool data = !(opt is "" or "none" or "no_data" or "false");
        using var ms = new MemoryStream();
        using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
        {
            using (var w = new StreamWriter(zip.CreateEntry("model.json").Open())) w.Write(m.ToJson(data).ToJsonString(new JsonSerializerOptions(J.Out) { WriteIndented = true }));
            using (var c = new StreamWriter(zip.CreateEntry(m.Type == "ESMSource" ? "_esmConfig" : "_config").Open())) c.Write(new JsonObject { ["modelName"] = m.Name, ["type"] = m.Type }.ToJsonString());
        }
        s.Notes.Add($"Model '{m.Name}' exported");
        return ms.ToArray();
    }
    JsonNode Import(IFormCollection? form)
    {
        var file = form?.Files.FirstOrDefault() ?? throw new ApiEx(412, "No file in the request");
        using var ms = new MemoryStream(); file.CopyTo(ms); ms.Position = 0; string text;
        try { using var zip = new ZipArchive(ms); using var r = new StreamReader((zip.GetEntry("model.json") ?? zip.Entries.First()).Open()); text = r.ReadToEnd(); }
        catch (InvalidDataException) { text = Encoding.UTF8.GetString(ms.ToArray()); }
        var node = J.Parse(text) ?? throw new ApiEx(412, "The file holds no model");
        if (form!["modelName"].ToString() is { Length: > 0 } nm) node["model"] = nm;
        var m = Model.From(node);
        models.RemoveAll(x => J.Eq(x.Name, m.Name)); models.Add(m);
        return JsonValue.Create($"Model '{m.Name}' imported with {m.Dims.Count} dimensions and {m.Cells.Count} cells");
    }

    // design and admin screens: one table each, a header row over one FLOATING_ROW column per field. Model setup and
    // dimension setup are read from and written to the models, calculation and report management to the repository's calc
    // scripts and formatted reports, the two variable screens to data.json's variables; validation checks each row at each
    // refresh (its save); the other screens keep their rows, seeded from data.json.
    // A save refuses a row with an empty field up to its key; a delete (or a model clear, or a token removal) takes the
    // rows whose key (the token) the user cleared; saving the access keys generates one for each user that has none.
    static readonly Dictionary<string, (string[] Head, int Key)> Screens = new(J.CI)
    {
        ["ui/modelSetup"] = (new[] { "Model", "Type", "Dimensions" }, 0), ["ui/dimensionSetup"] = (new[] { "Model", "Dimension", "Type" }, 1),
        ["ui/user"] = (new[] { "User", "Email", "Role", "Groups" }, 0), ["ui/group"] = (new[] { "Group", "Description" }, 0), ["ui/userGroup"] = (new[] { "User", "Group" }, 1),
        ["ui/user/accessKey"] = (new[] { "User", "Access Token" }, 0), ["ui/attributeSetup"] = (new[] { "Model", "Dimension", "Attribute", "Type" }, 2),
        ["ui/lookupSetup"] = (new[] { "Model", "Lookup", "Dimension" }, 1), ["ui/scopes"] = (new[] { "Model", "Scope", "Dimension", "Filter" }, 1),
        ["ui/modelSecurity"] = (new[] { "Model", "Group", "Access" }, 1), ["ui/dataLocking"] = (new[] { "Model", "Scenario", "Period", "Locked" }, 2),
        ["ui/loadData"] = (new[] { "Model", "File", "Separator" }, 1), ["ui/dataExport"] = (new[] { "Model", "Name", "Format" }, 1),
        ["ui/groupAccess"] = (new[] { "Group", "Task", "Access" }, 1), ["navigation/ui"] = (new[] { "Group", "Menu", "Visible" }, 1),
        ["ui/calcScript"] = (new[] { "Model", "Name", "Script" }, 1), ["ui/excelreport"] = (new[] { "Model", "Report" }, 1),
        ["variableLookup/ui"] = (new[] { "Model", "Dimension", "Variable", "Value" }, 2), ["variableSetup/ui"] = (new[] { "Model", "Dimension", "Variable", "Value" }, 2),
        ["ui/modelMap"] = (new[] { "Target Model", "Name", "Source Model" }, 1), ["ui/formulaDesigner"] = (new[] { "Name", "Model", "Dimension", "Formula" }, 0),
        ["modeldesigner"] = (new[] { "Model", "Dimension", "Member", "Result" }, 0), ["accessToken/ui"] = (new[] { "Name", "User", "Expires" }, 0),
        ["tenants"] = (new[] { "Setting", "Value" }, 0),
        ["admin/tenants"] = (new[] { "Application", "Licenses" }, 0), ["admin/supportUser"] = (new[] { "User", "Email", "Expires" }, 0),
        ["admin/newTenant"] = (new[] { "Application", "Licenses" }, 0), ["admin/deleteTenant"] = (new[] { "Application" }, 0),
    };
    static readonly Dictionary<string, string> ItemScreens = new(J.CI) { ["ui/calcScript"] = "calcscript", ["ui/excelreport"] = "executive" };
    readonly Dictionary<string, string> accessKeys = new(J.CI);
    readonly Dictionary<string, List<string[]>> screenRows = new(J.CI);
    List<string[]> ScreenRows(string key)
    {
        var groups = user.L("groups").Select(J.Str).OfType<string>().ToList();
        if (J.Eq(key, "ui/modelSetup")) return models.Select(m => new[] { m.Name, m.Type, string.Join(", ", m.Dims.Select(d => d.Name)) }).ToList();
        if (J.Eq(key, "ui/dimensionSetup")) return models.SelectMany(m => m.Dims.Select(d => new[] { m.Name, d.Name, d.Type })).ToList();
        if (J.Eq(key, "ui/user/accessKey")) return ScreenRows("ui/user").Select(r => new[] { r[0], accessKeys.GetValueOrDefault(r[0]) ?? "" }).ToList();
        if (ItemScreens.TryGetValue(key, out var type)) return items.Where(i => i.Type == type).Select(i => new[] { i.Model ?? "", i.Name, i.Script ?? "" }[..Screens[key].Head.Length]).ToList();
        if (key.StartsWith("variable")) return Vars(null, null).Select(v => new[] { v.S("model")!, v.S("dimension")!, v.S("variable")!, v.S("value") ?? "" }).ToList();
        if (screenRows.TryGetValue(key, out var rows)) return rows;
        return screenRows[key] = key switch
        {
            "ui/user" => new() { new[] { user.S("username")!, user.S("email") ?? "", user.S("role") ?? "", string.Join(",", groups) } },
            "ui/group" => groups.Select(g => new[] { g, "" }).ToList(),
            "ui/userGroup" => groups.Select(g => new[] { user.S("username")!, g }).ToList(),
            "ui/modelSecurity" => models.SelectMany(m => groups.Select(g => new[] { m.Name, g, "Write" })).ToList(),
            "modeldesigner" => models.Select(m => new[] { m.Name, "", "", Check(m.Name, "", "") }).ToList(),
            "admin/tenants" => Tenants().Select(t => new[] { t, "" }).ToList(),
            _ => new(),
        };
    }
    JsonObject ScreenUi(string key, string msg = "")
    {
        var (head, _) = Screens[key]; var rows = ScreenRows(key);
        var state = J.Eq(key, "ui/user/accessKey") ? new JsonObject { ["generate"] = rows.Any(r => r[1] == "") ? 1 : 0, ["remove"] = rows.Any(r => r[1] != "") ? 1 : 0 } : null;
        return J.Ui(key, null, key, FloatingRanges(head, rows, key), msg == "" ? $"{rows.Count} rows" : msg, null, state);
    }
    static JsonArray FloatingRanges(string[] head, List<string[]> rows, string tableId)
    {
        var ranges = new JsonArray { J.Range("FIXED", 1, 1, 1, head.Length, null, null, head), J.Range("FORMAT", 1, 1, 1, head.Length, null, null, Array.Empty<string>(), new JsonObject { ["bold"] = "true" }) };
        for (int c = 0; c < head.Length; c++) { int k = c; ranges.Add(J.Range("FLOATING_ROW", 2, c + 1, Math.Max(rows.Count, 1) + 1, c + 1, head[c], null, rows.Select(r => r[k]), null, tableId)); }
        return ranges;
    }
    string Check(string model, string dim, string member)
    {
        try { _ = dim == "" ? Mod(model) : member == "" ? Dimension(model, dim) : (object)Dimension(model, dim).Member(member); return "Valid"; }
        catch (ApiEx e) { return e.Message; }
    }
    List<string[]> PostedRows(string key, JsonNode? b)
    {
        var head = Screens[key].Head;
        var cols = head.Select(h => b.L("ranges").FirstOrDefault(r => r.S("type") == "FLOATING_ROW" && J.Eq(r.S("dimension"), h)).L("values").Select(v => J.Str(v)?.Trim() ?? "").ToList()).ToList();
        int n = cols.Max(c => c.Count);
        return Enumerable.Range(0, n).Select(i => cols.Select(c => i < c.Count ? c[i] : "").ToArray()).ToList();
    }
    // data export: one CSV entry (the model's leaf cells, dimensions then value) per row of the export sheet, zipped under the
    // first row's name; import loads such a zip (or one CSV) back, the model named by each entry
    object DataExport(HttpContext ctx, string p, JsonNode? b, IFormCollection? form)
    {
        if (p.EndsWith("/export"))
        {
            var rows = PostedRows("ui/dataExport", b).Where(r => r[0] != "").ToList();
            if (rows.Count == 0) throw new ApiEx(412, "Add a model to the export sheet");
            using var ms = new MemoryStream();
            using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
                foreach (var m in rows.Select(r => Mod(r[0])!).Distinct())
                {
                    using var w = new StreamWriter(zip.CreateEntry(m.Name + ".csv").Open());
                    foreach (var c in m.Cells) w.WriteLine(string.Join(",", c.Key.Split('|').Append(J.Fmt(c.Value))));
                }
            ctx.Response.Headers["Content-Disposition"] = $"attachment; filename=\"{(rows[0][1] == "" ? rows[0][0] : rows[0][1])}.zip\"";
            return ms.ToArray();
        }
        var file = form?.Files.FirstOrDefault() ?? throw new ApiEx(412, "No file in the request");
        using var fs = new MemoryStream(); file.CopyTo(fs); fs.Position = 0; int n = 0;
        var entries = new List<(string Model, string Text)>();
        try { using var zip = new ZipArchive(fs); foreach (var e in zip.Entries) using (var r = new StreamReader(e.Open())) entries.Add((Path.GetFileNameWithoutExtension(e.Name), r.ReadToEnd())); }
        catch (InvalidDataException) { entries.Add((Path.GetFileNameWithoutExtension(file.FileName), Encoding.UTF8.GetString(fs.ToArray()))); }
        foreach (var (model, text) in entries)
        {
            var m = Mod(model)!;
            foreach (var f in text.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Select(l => l.Split(',')))
                if (f.Length == m.Dims.Count + 1 && double.TryParse(f[^1], NumberStyles.Float, CultureInfo.InvariantCulture, out var v)) { Put(m, m.Dims.Select((d, i) => d.Member(f[i])).ToArray(), v); n++; }
        }
        return JsonValue.Create($"Imported {n} cells");
    }
    JsonNode Screen(string key, string verb, JsonNode? b)
    {
        var (head, keyCol) = Screens[key];
        if (ReadVerbs.Contains(verb)) return ScreenUi(key);
        var all = PostedRows(key, b); var posted = all.Where(r => r.Any(x => x != "")).ToList(); var old = ScreenRows(key);
        if (DropVerbs.Contains(verb))
        {
            int mark = J.Eq(key, "ui/user/accessKey") ? 1 : keyCol;
            var gone = all.Select((r, i) => (r, i)).Where(x => x.r[mark] == "" && x.i < old.Count).Select(x => old[x.i]).ToList();
            if (gone.Count == 0) throw new ApiEx(412, $"Clear the {head[mark]} of the rows to {verb}");
            foreach (var r in gone)
                if (J.Eq(key, "ui/user/accessKey")) accessKeys.Remove(r[0]);
                else if (J.Eq(key, "ui/modelSetup") && J.Eq(verb, "clear")) Mod(r[0])!.Cells.Clear();
                else if (J.Eq(key, "ui/modelSetup")) models.RemoveAll(m => J.Eq(m.Name, r[0]));
                else if (J.Eq(key, "ui/dimensionSetup")) EditDimension("deleteDimension", new JsonObject { ["model"] = r[0], ["dimension"] = r[1] });
                else if (ItemScreens.TryGetValue(key, out var kind)) items.RemoveAll(i => i.Type == kind && J.Eq(i.Name, r[1]));
                else if (key.StartsWith("variable")) ((JsonArray)tables["variables"]).Remove(Vars(r[0], r[1]).First(v => J.Eq(v.S("variable"), r[2])));
                else old.Remove(r);
            return ScreenUi(key, $"{gone.Count} rows: {verb} done");
        }
        if (posted.FirstOrDefault(r => r.Take(keyCol + 1).Contains("")) is not null) throw new ApiEx(412, $"Fill in {string.Join(" and ", head.Take(keyCol + 1))} on every row");
        if (J.Eq(key, "ui/user/accessKey"))
            foreach (var r in posted.Where(r => r[1] == "" && ScreenRows("ui/user").Any(u => J.Eq(u[0], r[0])))) accessKeys[r[0]] = Guid.NewGuid().ToString("N");
        if (J.Eq(key, "ui/modelSetup"))
        {
            foreach (var r in posted.Where(r => Mod(r[0], false) == null))
            {
                var dims = r[2].Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                if (dims.Length == 0) throw new ApiEx(412, $"Model '{r[0]}' needs at least one dimension");
                models.Add(new Model { Name = r[0], Type = r[1] == "" ? "Standard" : r[1] }.Also(m => m.Dims.AddRange(dims.Select(d => new Dim { Name = d }.Also(x => x.Add(d, null))))));
            }
        }
        else if (J.Eq(key, "ui/dimensionSetup"))
            foreach (var r in posted)
            {
                var d = Mod(r[0])!.D(r[1]); var type = r[2] == "" ? "Standard" : r[2];
                if (d == null) EditDimension("addDimension", new JsonObject { ["model"] = r[0], ["dimension"] = r[1], ["type"] = type });
                else d.Type = type;
            }
        else if (ItemScreens.TryGetValue(key, out var type))
            foreach (var r in posted)
            {
                var m = Mod(r[0])!; var it = FindItem(null, r[1], type, null) ?? new Item { Id = NewId(type), ParentId = items.FirstOrDefault(i => i.Type == "folder")?.Id ?? "", Name = r[1], Type = type }.Also(items.Add);
                it.Model = m.Name; if (r.Length > 2) it.Script = r[2];
            }
        else if (key.StartsWith("variable"))
            tables["variables"] = new JsonArray(posted.Select(r => (JsonNode?)new JsonObject { ["model"] = Mod(r[0])!.Name, ["dimension"] = Dimension(r[0], r[1]).Name, ["variable"] = r[2], ["value"] = Dimension(r[0], r[1]).Member(r[3]) }).ToArray());
        else if (!J.Eq(key, "ui/user/accessKey")) { old.Clear(); old.AddRange(J.Eq(key, "modeldesigner") ? posted.Select(r => J.With(r, 3, Check(r[0], r[1], r[2]))) : posted); }
        return ScreenUi(key, "Saved");
    }

    // Create App and Delete App: a blank form whose rows name the applications to add (with their licenses) or to delete; the
    // user's applications (offered at sign-in) and Tenant Admin's list follow, and the reply is that list
    JsonNode TenantApps(string key, JsonNode? b)
    {
        var apps = (JsonArray)user["tenants"]!; var listed = ScreenRows("admin/tenants"); bool add = J.Eq(key, "admin/newTenant");
        var named = PostedRows(key, b).Where(r => r[0] != "").ToList();
        if (named.Count == 0) throw new ApiEx(412, "Fill in the Application");
        foreach (var r in named)
        {
            var app = apps.FirstOrDefault(t => J.Eq(J.Str(t), r[0]));
            if (add == (app != null)) throw new ApiEx(412, add ? $"Application '{r[0]}' exists already" : $"No application '{r[0]}'");
            if (add) { apps.Add(r[0]); listed.Add(new[] { r[0], r[1] }); }
            else { apps.Remove(app); listed.RemoveAll(x => J.Eq(x[0], r[0])); }
        }
        return ScreenUi("admin/tenants", $"{named.Count} applications {(add ? "created" : "deleted")}");
    }

    // everything else: tables kept by path
    static readonly HashSet<string> ReadVerbs = new(J.CI) { "get", "refresh", "open", "all" }, DropVerbs = new(J.CI) { "delete", "deleteItem", "clear" };
    static readonly HashSet<string> ListTables = new(J.CI) { "ui/calcScript/getBreakbackMetadata" };
    JsonNode Generic(string method, string p, JsonNode? b)
    {
        var segs = p.Split('/'); string last = segs[^1];
        bool strip = segs.Length > 1 && (ReadVerbs.Contains(last) || DropVerbs.Contains(last) || J.Eq(last, "save"));
        string key = strip ? string.Join('/', segs[..^1]) : p;
        JsonNode Empty() => ListTables.Contains(p) ? new JsonArray() : J.Ui(null, null, null, null, $"No {key} data yet");
        if (ReadVerbs.Contains(last) || (last.Length > 3 && last.StartsWith("get")) || (!strip && method == "GET")) return tables.TryGetValue(key, out var t) ? t.DeepClone() : Empty();
        if (DropVerbs.Contains(last) || (!strip && method == "DELETE")) { tables.Remove(key); return Empty(); }
        tables[key] = b?.DeepClone() ?? Empty();
        return tables[key].DeepClone();
    }
    string NewId(string prefix) => $"{prefix}-{++seq}";
}

static class Ext
{
    public static T Also<T>(this T x, Action<T> f) { f(x); return x; }
}

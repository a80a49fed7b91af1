// Stand-in for the channel managers' HTTP endpoints (STH/STMX booking fetch and acknowledgement, STM SOAP
// pull, RTR pull, inventory and rate messages, STH's card service, the language-detect and name-translation
// services) and for the hotel system at
// POSTURL, which receives the forwarded reservations. An HTTP/1.1 server on 127.0.0.1:
//     dotnet ChannelManager.dll --port N --data <dir>
// Every answer is computed from the files queued under <dir> and from the request.
//
// <dir>/queue/<CH>/<HotelCode>/*.xml: reservations queued to channel CH (STH, STMX, STM or RTR) for the
// hotel code the request names, handed out in file-name order. The channel is the first segment of the
// request path when it names one (http://127.0.0.1:N/STMX/...); otherwise it follows from the request:
// OTA_FetchBookingsRQ -> STH, SOAP OTA_ReadRQ -> STM, OTA_ReadRQ in the erevmax namespace -> RTR.
// - STH/STMX, POST OTA_FetchBookingsRQ (hotel code = Location@LocationId): the reply is the next queued
//   file, unchanged, and the file moves to <dir>/sent/. A file is one OTA_HotelResNotifRQ,
//   OTA_HotelResModifyNotifRQ or OTA_CancelRQ document whose first UniqueID@ID is the booking id. With
//   nothing queued the reply is an empty body. LastBookingReceived is not used: a file goes out once.
//   POST reservations_notif (the acknowledgement): kept in <dir>/posts/ like any post; each
//   reservation_notif/id moves its booking (sent or still queued) to <dir>/delivered/.
// - STM (SOAP OTA_ReadRQ, HotelReadRequest@HotelCode) and RTR (OTA_ReadRQ, HotelCode): a file is one
//   HotelReservation element (or a document holding one) whose ResStatus is Book|Modify|Cancel (STM) or
//   Commit|Modify|Cancel (RTR); none counts as Book/Commit. The reply is OTA_ResRetrieveRS (in a SOAP
//   envelope for STM) with <Success/> and a ReservationsList of every queued file matching
//   SelectionCriteria@ResStatus (none or "All" matches all), which move to <dir>/delivered/. With none
//   matching there is no ReservationsList, which the caller reads as nothing to forward.
// - STH card service, a JSON POST by its "action": generatekey issues a token for hotel_code; viewdata and
//   viewpostdata, with that token in X-DRANOVIA-Oauth-Token, answer {"status":"Success","data":...} from
//   <dir>/queue/STHCC/<hotel_code>/<b_id>.json, a card {"data":<number>,"expiry_date":..,"card_holder_name":..,
//   "cvv":..}: viewdata's data is that card without its cvv as a JSON text, viewpostdata's the cvv. A card is not
//   used up. A wrong token or no card: {"status":"Fail","error":...}.
// - <any path>/translate_a/single?q=<text>: [[[null,null,null,<text transliterated to Latin (ASCII) by ICU>]]].
// - <any path>/detect?q=<text>: {"data":{"detections":[...]}} with the language of the script most of q's
//   letters are written in (Kana makes Han Japanese); an empty list when q has no letters of a known script.
// - Anything else (forwarded replies, inventory, rates, JSON): stored as
//   <dir>/posts/<seq>_<path>.<xml|json|txt> and answered 200: for XML an OTA_..RS root named after the
//   request's OTA element (RQ -> RS, same namespace, its EchoToken echoed) holding <Success/>, inside a
//   SOAP envelope when the request was one; for JSON {"status":"success"}; otherwise "Success".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using System.Web;
using System.Xml;
using ICU4N.Text;

static class Program
{
    const string Erevmax = "http://service.pull.reservation.rtc.erevmax.com";
    static readonly string[] Channels = { "STH", "STMX", "STM", "RTR" };
    static readonly object Gate = new object();
    static readonly Dictionary<string, string> Tokens = new Dictionary<string, string>();
    static string Data;
    static int Seq;

    static void Main(string[] args)
    {
        int port = int.Parse(Arg(args, "--port"));
        Data = Path.GetFullPath(Arg(args, "--data"));
        Directory.CreateDirectory(Path.Combine(Data, "posts"));
        Seq = Directory.GetFiles(Path.Combine(Data, "posts"))
            .Select(f => int.TryParse(Path.GetFileName(f).Split('_')[0], out int n) ? n : 0).DefaultIfEmpty(0).Max();
        var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        Console.WriteLine($"ChannelManager listening on http://127.0.0.1:{port}/");
        while (true)
        {
            HttpListenerContext ctx = listener.GetContext();
            Task.Run(() => Serve(ctx));
        }
    }

    static string Arg(string[] args, string name)
    {
        int i = Array.IndexOf(args, name);
        if (i < 0 || i + 1 >= args.Length) throw new ArgumentException("usage: ChannelManager --port N --data <dir>");
        return args[i + 1];
    }

    static void Serve(HttpListenerContext ctx)
    {
        (string type, string text) reply;
        try
        {
            string body;
            using (var r = new StreamReader(ctx.Request.InputStream, Encoding.UTF8)) body = r.ReadToEnd();
            lock (Gate) reply = Handle(ctx.Request.Url, body, ctx.Request.Headers["X-DRANOVIA-Oauth-Token"]);
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine(ex);
            ctx.Response.StatusCode = ex is FileNotFoundException ? 404 : 500;
            reply = ("text/plain", ex.Message);
        }
        try
        {
            byte[] b = Encoding.UTF8.GetBytes(reply.text);
            ctx.Response.ContentType = reply.type + "; charset=utf-8";
            ctx.Response.ContentLength64 = b.Length;
            ctx.Response.OutputStream.Write(b, 0, b.Length);
            ctx.Response.Close();
        }
        catch (Exception ex) { Console.Error.WriteLine(ex.Message); }
    }

    static (string, string) Handle(Uri url, string body, string token)
    {
        string path = url.AbsolutePath;
        if (path.EndsWith("/translate_a/single"))
            return ("application/json", new JsonArray(new JsonArray(new JsonArray(null, null, null,
                Transliterator.GetInstance("Any-Latin; Latin-ASCII").Transliterate(HttpUtility.ParseQueryString(url.Query)["q"] ?? "")))).ToJsonString());
        if (path.EndsWith("/detect")) return ("application/json", Detect(HttpUtility.ParseQueryString(url.Query)["q"]));
        string seg = path.Trim('/').Split('/')[0].ToUpperInvariant();
        string channel = Channels.Contains(seg) ? seg : null;
        XmlDocument doc = new XmlDocument();
        try { doc.LoadXml(body); } catch (XmlException) { doc = null; }
        if (doc != null)
        {
            XmlElement root = doc.DocumentElement, envelope = root.LocalName == "Envelope" ? root : null;
            XmlElement rq = envelope != null ? Child(Child(envelope, "Body")) ?? root : root;
            if (rq.LocalName == "OTA_FetchBookingsRQ")
                return ("text/xml", Fetch(channel ?? "STH", Attr(Desc(rq, "Location"), "LocationId")));
            if (rq.LocalName == "OTA_ReadRQ")
                return ("text/xml", Pull(channel ?? (rq.NamespaceURI == Erevmax ? "RTR" : "STM"), rq, envelope));
            Store(path, body, "xml");
            if (rq.LocalName == "reservations_notif") return ("text/xml", Ack(rq));
            string name = rq.LocalName.EndsWith("RQ") ? rq.LocalName[..^2] + "RS" : rq.LocalName.EndsWith("RS") ? rq.LocalName : rq.LocalName + "RS";
            return ("text/xml", Wrap(name, rq, "<Success/>", envelope));
        }
        string t = body.TrimStart();
        if (t.StartsWith("{") || t.StartsWith("["))
        {
            JsonNode json = null;
            try { json = JsonNode.Parse(body); } catch (System.Text.Json.JsonException) { }
            if (json is JsonObject && json["action"] != null) return ("application/json", Card(json, token));
            Store(path, body, "json");
            return ("application/json", "{\"status\":\"success\"}");
        }
        Store(path, body, "txt");
        return ("text/plain", "Success");
    }

    // STH/STMX: the next queued booking of this location goes out once, unchanged.
    static string Fetch(string channel, string hotel)
    {
        string file = Queued(channel, hotel).FirstOrDefault();
        if (file == null) return "";
        string text = File.ReadAllText(file);
        Move(file, "queue", "sent");
        return text;
    }

    // The acknowledgement marks each named booking delivered.
    static string Ack(XmlElement rq)
    {
        var sb = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?><reservations_notif_rs>");
        foreach (XmlElement n in rq.GetElementsByTagName("reservation_notif"))
        {
            string id = Desc(n, "id")?.InnerText.Trim() ?? "";
            bool found = false;
            foreach (string state in new[] { "sent", "queue" })
                foreach (string ch in new[] { "STH", "STMX" })
                {
                    string dir = Path.Combine(Data, state, ch);
                    if (found || !Directory.Exists(dir)) continue;
                    string file = Directory.GetFiles(dir, "*.xml", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal)
                        .FirstOrDefault(f => Attr(Desc(Load(f).DocumentElement, "UniqueID"), "ID") == id);
                    if (file != null) { Move(file, state, "delivered"); found = true; }
                }
            sb.Append("<reservation_notif><id>" + Esc(id) + "</id><status>" + (found ? "Success" : "NotFound") + "</status></reservation_notif>");
        }
        return sb.Append("</reservations_notif_rs>").ToString();
    }

    // STM/RTR: every queued reservation of this hotel with the asked status, in one ReservationsList.
    static string Pull(string channel, XmlElement rq, XmlElement envelope)
    {
        string hotel = Attr(Desc(rq, "HotelReadRequest"), "HotelCode");
        string wanted = Attr(Desc(rq, "SelectionCriteria"), "ResStatus");
        var list = new StringBuilder();
        foreach (string file in Queued(channel, hotel))
        {
            XmlElement res = Load(file).DocumentElement;
            string status = Attr(res.LocalName == "HotelReservation" ? res : Desc(res, "HotelReservation") ?? res, "ResStatus");
            if (status == "") status = channel == "RTR" ? "Commit" : "Book";
            if (wanted != "" && !wanted.Equals("All", StringComparison.OrdinalIgnoreCase) && !wanted.Equals(status, StringComparison.OrdinalIgnoreCase)) continue;
            list.Append(res.OuterXml);
            Move(file, "queue", "delivered");
        }
        string inner = "<Success/>" + (list.Length > 0 ? "<ReservationsList>" + list + "</ReservationsList>" : "");
        return Wrap("OTA_ResRetrieveRS", rq, inner, envelope);
    }

    // STH card service: a token for the hotel, then the booking's queued card and its CVV.
    static string Card(JsonNode rq, string token)
    {
        string action = rq["action"].ToString(), hotel = rq["hotel_code"]?.ToString() ?? "", booking = rq["b_id"]?.ToString() ?? "";
        if (action == "generatekey")
        {
            string issued = Guid.NewGuid().ToString("N");
            Tokens[issued] = hotel;
            return new JsonObject { ["status"] = "Success", ["access_token"] = issued }.ToJsonString();
        }
        string file = Path.Combine(Data, "queue", "STHCC", SafeName(hotel), SafeName(booking) + ".json");
        string error = token == null || !Tokens.TryGetValue(token, out string h) || h != hotel ? "Invalid token"
            : !File.Exists(file) ? "No card for booking " + booking : null;
        if (error != null) return new JsonObject { ["status"] = "Fail", ["error"] = error }.ToJsonString();
        JsonObject c = JsonNode.Parse(File.ReadAllText(file)).AsObject();
        string data = action == "viewpostdata" ? c["cvv"]?.ToString()
            : new JsonObject { ["data"] = c["data"]?.ToString(), ["expiry_date"] = c["expiry_date"]?.ToString(), ["card_holder_name"] = c["card_holder_name"]?.ToString() }.ToJsonString();
        return new JsonObject { ["status"] = "Success", ["data"] = data }.ToJsonString();
    }

    // An OTA reply root in the request's namespace, echoing its EchoToken and Version.
    static string Wrap(string name, XmlElement rq, string inner, XmlElement envelope)
    {
        var echo = rq.SelectSingleNode("descendant-or-self::*[@EchoToken]") as XmlElement;
        string version = Attr(echo ?? rq, "Version");
        string x = "<" + name + (rq.NamespaceURI != "" ? " xmlns=\"" + Esc(rq.NamespaceURI) + "\"" : "")
            + (echo != null ? " EchoToken=\"" + Esc(echo.GetAttribute("EchoToken")) + "\"" : "")
            + " TimeStamp=\"" + DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture) + "\""
            + " Version=\"" + Esc(version == "" ? "1.0" : version) + "\">" + inner + "</" + name + ">";
        if (envelope != null)
        {
            string p = envelope.Prefix == "" ? "soap" : envelope.Prefix;
            x = $"<{p}:Envelope xmlns:{p}=\"{Esc(envelope.NamespaceURI)}\"><{p}:Body>{x}</{p}:Body></{p}:Envelope>";
        }
        return "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + x;
    }

    static readonly (int lo, int hi, string lang)[] Scripts =
    {
        (0x41, 0x24F, "en"), (0x1E00, 0x1EFF, "en"), (0x370, 0x3FF, "el"), (0x1F00, 0x1FFF, "el"),
        (0x400, 0x52F, "ru"), (0x590, 0x5FF, "he"), (0xFB1D, 0xFB4F, "he"), (0x600, 0x6FF, "ar"), (0x750, 0x77F, "ar"),
        (0xFB50, 0xFDFF, "ar"), (0xFE70, 0xFEFF, "ar"), (0x900, 0x97F, "hi"), (0xE00, 0xE7F, "th"),
        (0x1100, 0x11FF, "ko"), (0x3130, 0x318F, "ko"), (0xAC00, 0xD7AF, "ko"), (0x3040, 0x30FF, "ja"),
        (0x31F0, 0x31FF, "ja"), (0xFF66, 0xFF9F, "ja"), (0x3400, 0x4DBF, "zh"), (0x4E00, 0x9FFF, "zh"), (0xF900, 0xFAFF, "zh"),
    };

    static string Detect(string q)
    {
        var count = new Dictionary<string, int>();
        int letters = 0;
        foreach (char c in q ?? "")
        {
            if (!char.IsLetter(c)) continue;
            letters++;
            var s = Scripts.FirstOrDefault(r => c >= r.lo && c <= r.hi);
            if (s.lang != null) count[s.lang] = count.GetValueOrDefault(s.lang) + 1;
        }
        if (count.Count == 0) return "{\"data\":{\"detections\":[]}}";
        if (count.ContainsKey("ja") && count.Remove("zh", out int han)) count["ja"] += han;
        var best = count.OrderByDescending(kv => kv.Value).First();
        double share = (double)best.Value / letters;
        return "{\"data\":{\"detections\":[{\"language\":\"" + best.Key + "\",\"isReliable\":" + (share >= 0.5 ? "true" : "false")
            + ",\"confidence\":" + Math.Round(share * 10, 2).ToString(CultureInfo.InvariantCulture) + "}]}}";
    }

    static void Store(string path, string body, string ext) =>
        File.WriteAllText(Path.Combine(Data, "posts", $"{++Seq:D6}_{SafeName(path.Trim('/'))}.{ext}"), body);

    static IEnumerable<string> Queued(string channel, string hotel)
    {
        string dir = Path.Combine(Data, "queue", channel, SafeName(hotel));
        return Directory.Exists(dir) ? Directory.GetFiles(dir, "*.xml").OrderBy(f => f, StringComparer.Ordinal).ToList() : new List<string>();
    }

    static void Move(string file, string from, string to)
    {
        string target = Path.Combine(Data, to, Path.GetRelativePath(Path.Combine(Data, from), file));
        Directory.CreateDirectory(Path.GetDirectoryName(target));
        File.Move(file, target, true);
    }

    static XmlDocument Load(string file) { var d = new XmlDocument(); d.Load(file); return d; }
    static XmlElement Child(XmlElement e, string name = null) =>
        e?.ChildNodes.OfType<XmlElement>().FirstOrDefault(c => name == null || c.LocalName == name);
    static XmlElement Desc(XmlElement e, string name) =>
        e?.SelectSingleNode("descendant-or-self::*[local-name()='" + name + "']") as XmlElement;
    static string Attr(XmlElement e, string name) => e?.GetAttribute(name).Trim() ?? "";
    static string Esc(string s) => SecurityElement.Escape(s);
    static string SafeName(string s)
    {
        s = new string(s.Select(c => char.IsLetterOrDigit(c) || c == '-' || c == '.' ? c : '_').ToArray()).Trim('.');
        return s == "" ? "root" : s;
    }
}

// Stand-in for the УТМ (the ЕГАИС transport module, an HTTP server), for running and testing the
// client here; it is NOT the real module. It keeps its own state (state.xml) in memory and computes
// every answer from that state and the request. Contract: ../shared/UTM-REPLIES.md.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;

namespace UtmStub
{
    public class Utm
    {
        const string NsDoc = "http://fsrar.ru/WEGAIS/WB_DOC_SINGLE_01";
        const string NsTicket = "http://fsrar.ru/WEGAIS/Ticket";
        const string Wegais = "http://fsrar.ru/WEGAIS/";
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        static readonly HashSet<string> NoInterim = new HashSet<string> {
            "QueryResendDoc", "QueryClients_v2", "QueryForm2History", "QueryHistoryFormB", "QueryRestBCode",
            "QueryRests", "QueryRests_v2", "QueryRests_v3", "QueryRestsShop_v2", "QueryRests_Mini",
            "QueryRestsShop_Mini", "QueryNATTN" };

        class Partner { public string Id, Inn, Kpp, FullName, ShortName, Country = "643", Region, Address, VersionWB; }
        class Product { public string AlcCode, FullName, AlcVolume, Capacity, VCode, Producer; }
        class Stock { public string F1, F2, AlcCode, Accounting; public decimal Qty; public bool Blocked; public List<string> Marks = new List<string>(); }
        class Shop { public string AlcCode; public decimal Qty; }
        class WbPos { public string Identity, AlcCode, Price, F1, F2, Accounting; public decimal Qty; public List<string> Marks = new List<string>(); }
        class WayBill { public string RegId, Number, Date, Shipper; public int Version; public bool Answered; public List<WbPos> Positions = new List<WbPos>(); }
        class Step { public string F2, OperationB, DocType, DocId, OperDate; public decimal Qty; }
        class Reply { public int N; public string ReplyId, Type, Body; }
        class Out { public string Type, Body, ReplyId; public Out(string t, string b, string r = null) { Type = t; Body = b; ReplyId = r; } }
        class Pos { public string Identity, F2, AlcCode; public decimal Qty; public List<string> Marks; public XElement El; }
        class Refusal : Exception { public Refusal(string m) : base(m) { } }

        readonly object sync = new object();
        string version;
        Partner org;
        readonly List<Partner> partners = new List<Partner>();
        readonly Dictionary<string, Product> products = new Dictionary<string, Product>();
        readonly List<Stock> reg1 = new List<Stock>();
        readonly List<Shop> reg2 = new List<Shop>();
        readonly List<WayBill> waybills = new List<WayBill>();
        readonly List<Step> history = new List<Step>();
        readonly List<Reply> queue = new List<Reply>();
        int counter, regCounter;
        DateTime lastRests = DateTime.MinValue;
        HttpListener listener;
        int port;

        public Utm(string statePath = null)
        {
            XDocument d;
            string file = statePath ?? DefaultStatePath();
            if (file != null) d = XDocument.Load(file);
            else using (var s = typeof(Utm).Assembly.GetManifestResourceStream("UtmStub.state.xml")) d = XDocument.Load(s);
            Load(d.Root);
        }

        public string Url => "http://localhost:" + port + "/";

        /// <summary>Starts listening; port 0 picks a free port. Returns the port.</summary>
        public int Start(int port = 0)
        {
            for (int attempt = 0; ; attempt++)
            {
                int p = port != 0 ? port : FreePort();
                var l = new HttpListener();
                l.Prefixes.Add("http://localhost:" + p + "/");
                l.Prefixes.Add("http://127.0.0.1:" + p + "/");
                try { l.Start(); }
                catch (Exception) when (port == 0 && attempt < 10) { try { l.Close(); } catch { } continue; }
                listener = l;
                this.port = p;
                break;
            }
            var loop = listener;
            new Thread(() => Loop(loop)) { IsBackground = true, Name = "UtmStub" }.Start();
            return this.port;
        }

        public void Stop()
        {
            var l = listener;
            listener = null;
            if (l == null) return;
            try { l.Stop(); } catch { }
            try { l.Close(); } catch { }
        }

        /// <summary>Quantity held now on the 1st register by справка 2 (0 if unknown).</summary>
        public double Количество1(string f2RegId)
        {
            lock (sync) return (double)(reg1.FirstOrDefault(s => s.F2 == f2RegId)?.Qty ?? 0m);
        }

        /// <summary>Quantity held now on the 2nd register by alcocode (0 if unknown).</summary>
        public double Количество2(string alcCode)
        {
            lock (sync) return (double)(reg2.FirstOrDefault(s => s.AlcCode == alcCode)?.Qty ?? 0m);
        }

        public static void Main(string[] args)
        {
            int port = 8080;
            string state = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--port" && i + 1 < args.Length) port = int.Parse(args[++i], Inv);
                else if (args[i] == "--state" && i + 1 < args.Length) state = args[++i];
                else { Console.Error.WriteLine("usage: UtmStub.exe [--port N] [--state state.xml]"); Environment.Exit(2); }
            }
            var utm = new Utm(state);
            utm.Start(port);
            Console.WriteLine("UTM stand-in (not the real transport module) listening on " + utm.Url + " for FSRAR ID " + utm.org.Id);
            var done = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; done.Set(); };
            done.WaitOne();
            utm.Stop();
        }

        // ---------------------------------------------------------------- state

        static string DefaultStatePath()
        {
            var dirs = new List<string> { AppDomain.CurrentDomain.BaseDirectory };
            try { dirs.Add(Path.GetDirectoryName(new Uri(typeof(Utm).Assembly.CodeBase).LocalPath)); } catch { }
            try { dirs.Add(Path.GetDirectoryName(typeof(Utm).Assembly.Location)); } catch { }
            return dirs.Where(d => !string.IsNullOrEmpty(d)).Select(d => Path.Combine(d, "state.xml")).FirstOrDefault(File.Exists);
        }

        static string A(XElement e, string name) => (string)e.Attribute(name);
        static decimal Num(string s) => decimal.Parse(s.Trim().Replace(',', '.'), NumberStyles.Float, Inv);
        static string Q(decimal q) => q.ToString("0.####", Inv);

        Partner ReadPartner(XElement e) => new Partner
        {
            Id = A(e, "FsrarId"), Inn = A(e, "Inn"), Kpp = A(e, "Kpp"), FullName = A(e, "FullName"),
            ShortName = A(e, "ShortName") ?? A(e, "FullName"), Country = A(e, "Country") ?? "643",
            Region = A(e, "Region"), Address = A(e, "Address"), VersionWB = A(e, "VersionWB")
        };

        void Load(XElement r)
        {
            version = A(r, "Version") ?? "4.2.0-b2700";
            org = ReadPartner(r.Element("Org"));
            foreach (var e in r.Elements("Partners").Elements("Partner")) partners.Add(ReadPartner(e));
            foreach (var e in r.Elements("Products").Elements("Product"))
                products[A(e, "AlcCode")] = new Product
                {
                    AlcCode = A(e, "AlcCode"), FullName = A(e, "FullName"), AlcVolume = A(e, "AlcVolume"),
                    Capacity = A(e, "Capacity"), VCode = A(e, "VCode"), Producer = A(e, "Producer")
                };
            foreach (var e in r.Elements("Register1").Elements("Stock"))
                reg1.Add(new Stock
                {
                    F1 = A(e, "F1"), F2 = A(e, "F2"), AlcCode = A(e, "AlcCode"), Qty = Num(A(e, "Quantity")),
                    Accounting = A(e, "Accounting") ?? "none", Blocked = A(e, "Blocked") == "true",
                    Marks = e.Elements("Mark").Select(m => m.Value.Trim()).ToList()
                });
            foreach (var e in r.Elements("Register2").Elements("Shop"))
                reg2.Add(new Shop { AlcCode = A(e, "AlcCode"), Qty = Num(A(e, "Quantity")) });
            foreach (var e in r.Elements("WayBills").Elements("WayBill"))
                waybills.Add(new WayBill
                {
                    RegId = A(e, "RegId"), Number = A(e, "Number"), Date = A(e, "Date"), Shipper = A(e, "Shipper"),
                    Version = int.Parse(A(e, "Version") ?? "4", Inv), Answered = A(e, "Answered") == "true",
                    Positions = e.Elements("Position").Select(p => new WbPos
                    {
                        Identity = A(p, "Identity"), AlcCode = A(p, "AlcCode"), Qty = Num(A(p, "Quantity")), Price = A(p, "Price"),
                        F1 = A(p, "F1"), F2 = A(p, "F2"), Accounting = A(p, "Accounting") ?? "none",
                        Marks = p.Elements("Mark").Select(m => m.Value.Trim()).ToList()
                    }).ToList()
                });
            foreach (var e in r.Elements("History").Elements("Step"))
                history.Add(new Step
                {
                    F2 = A(e, "F2"), OperationB = A(e, "OperationB"), Qty = Num(A(e, "Quantity")),
                    DocType = A(e, "DocType"), DocId = A(e, "DocId"), OperDate = A(e, "OperDate")
                });
        }

        Partner FindOrg(string id) => id == org.Id ? org : partners.FirstOrDefault(p => p.Id == id);
        Stock FindStock(string f2) => f2 == null ? null : reg1.FirstOrDefault(s => s.F2 == f2);
        Shop FindShop(string alc, bool create)
        {
            var s = reg2.FirstOrDefault(x => x.AlcCode == alc);
            if (s == null && create) reg2.Add(s = new Shop { AlcCode = alc });
            return s;
        }
        void AddStep(string f2, string op, decimal q, string docType, string docId) =>
            history.Add(new Step { F2 = f2, OperationB = op, Qty = q, DocType = docType, DocId = docId, OperDate = Now() });

        // ---------------------------------------------------------------- HTTP

        static int FreePort()
        {
            var t = new TcpListener(IPAddress.Loopback, 0);
            t.Start();
            int p = ((IPEndPoint)t.LocalEndpoint).Port;
            t.Stop();
            return p;
        }

        void Loop(HttpListener l)
        {
            while (l.IsListening)
            {
                HttpListenerContext c;
                try { c = l.GetContext(); }
                catch { if (!l.IsListening) break; Thread.Sleep(10); continue; }
                ThreadPool.QueueUserWorkItem(_ => Serve(c));
            }
        }

        void Serve(HttpListenerContext ctx)
        {
            try
            {
                var req = ctx.Request;
                string path = req.Url.AbsolutePath.Trim('/');
                string m = req.HttpMethod.ToUpperInvariant();
                string host = req.Headers["Host"] ?? ("localhost:" + port);
                if (m == "GET" && path == "info/version") Send(ctx, 200, "text/plain; charset=utf-8", version);
                else if (m == "GET" && path == "diagnosis")
                    Send(ctx, 200, Xml, "<?xml version=\"1.0\" encoding=\"UTF-8\"?><A>" + E("L", org.Kpp) + E("O", org.FullName) + E("OU", org.Inn) + E("CN", org.Id) + "</A>");
                else if (m == "GET" && path == "opt/out") Send(ctx, 200, Xml, ListOut(host));
                else if (path.StartsWith("opt/out/") && (m == "GET" || m == "DELETE")) OutDoc(ctx, path.Substring(8), m == "DELETE");
                else if (m == "POST" && path.StartsWith("opt/in/")) Send(ctx, 200, Xml, In(path.Substring(7), ReadAll(req.InputStream), req.ContentType));
                else Send(ctx, 404, "text/plain; charset=utf-8", "Not found: " + m + " /" + path);
            }
            catch (Exception ex)
            {
                // a POST always gets 200 with <error> (the client calls EnsureSuccessStatusCode)
                try { Send(ctx, ctx.Request.HttpMethod == "POST" ? 200 : 500, Xml, ErrorA("internal error: " + ex.Message)); }
                catch { try { ctx.Response.Abort(); } catch { } }
            }
        }

        const string Xml = "application/xml; charset=utf-8";

        static void Send(HttpListenerContext ctx, int status, string type, string body)
        {
            byte[] b = new UTF8Encoding(false).GetBytes(body);
            var r = ctx.Response;
            r.StatusCode = status;
            r.KeepAlive = false; // the client never closes its HttpWebResponses; a closed connection frees its slot
            r.ContentType = type;
            r.ContentLength64 = b.Length;
            r.OutputStream.Write(b, 0, b.Length);
            r.OutputStream.Close();
        }

        static byte[] ReadAll(Stream s)
        {
            using (var ms = new MemoryStream()) { s.CopyTo(ms); return ms.ToArray(); }
        }

        string ListOut(string host)
        {
            var sb = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"no\"?><A>");
            lock (sync)
                foreach (var r in queue)
                    sb.Append("<url replyId=\"").Append(Esc(r.ReplyId)).Append("\">http://").Append(Esc(host))
                      .Append("/opt/out/").Append(r.Type).Append('/').Append(r.N).Append("</url>");
            return sb.Append("<ver>2</ver></A>").ToString();
        }

        void OutDoc(HttpListenerContext ctx, string rest, bool delete)
        {
            var parts = rest.Split('/');
            Reply r = null;
            lock (sync)
                if (parts.Length == 2 && int.TryParse(parts[1], out int n))
                {
                    r = queue.FirstOrDefault(x => x.N == n && x.Type == parts[0]);
                    if (r != null && delete) queue.Remove(r);
                }
            if (r == null) Send(ctx, 404, "text/plain; charset=utf-8", "Not found: /opt/out/" + rest);
            else if (delete) Send(ctx, 200, Xml, "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"no\"?><A><result>deleted</result><ver>2</ver></A>");
            else Send(ctx, 200, Xml, r.Body);
        }

        static string ErrorA(string reason) =>
            "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"no\"?><A><error>" + Esc(reason) + "</error><ver>2</ver></A>";

        /// <summary>POST opt/in/{docType}: the answer text; replies are queued under the new transport id.</summary>
        string In(string docType, byte[] body, string contentType)
        {
            XDocument d;
            byte[] file;
            try
            {
                file = ExtractFile(body, contentType);
                d = ParseXml(file);
            }
            catch (Exception ex) { return ErrorA("The document could not be read as XML: " + ex.Message); }
            var docEl = d.Root.Elements().FirstOrDefault(e => e.Name.LocalName == "Document")?.Elements().FirstOrDefault(e => e.Name.LocalName == docType)
                        ?? d.Root.DescendantsAndSelf().FirstOrDefault(e => e.Name.LocalName == docType);
            if (docEl == null) return ErrorA("No element " + docType + " in the document (" + d.Root.Name.LocalName + ")");
            string owner = V(d.Root, "FSRAR_ID");
            if (owner != null && owner != org.Id) return ErrorA("Owner FSRAR_ID " + owner + " is not this module's " + org.Id);
            string tid = Guid.NewGuid().ToString("D");
            List<Out> outs;
            // Every reply is built from the in-memory state and queued at once inside this one
            // lock, so GET opt/out lists it as soon as the POST returns. The real УТМ only passes
            // the document on to ЕГАИС, and its tickets and replies arrive later.
            lock (sync)
            {
                try
                {
                    if (docType == "QueryFilter") return QueryFilter(docEl);
                    outs = Handle(docType, docEl, tid);
                }
                catch (Exception ex) { return ErrorA("The document " + docType + " could not be processed: " + ex.Message); }
                if (outs == null) return ErrorA("Unknown document type " + docType);
                if (!NoInterim.Contains(docType)) Enqueue(tid, "Ticket", Interim(tid, docType));
                foreach (var o in outs) Enqueue(o.ReplyId ?? tid, o.Type, o.Body);
            }
            string sign;
            // The sign value here is the uppercase hex SHA-256 of the posted file bytes. The real
            // УТМ returns an electronic signature of the document made with the organisation's
            // key, so the two values are not comparable.
            using (var sha = SHA256.Create()) sign = string.Concat(sha.ComputeHash(file).Select(b => b.ToString("X2")));
            return "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"no\"?><A><url>" + tid + "</url><sign>" + sign + "</sign><ver>2</ver></A>";
        }

        void Enqueue(string replyId, string type, string body) => queue.Add(new Reply { N = ++counter, ReplyId = replyId, Type = type, Body = body });

        static byte[] ExtractFile(byte[] body, string contentType)
        {
            if (contentType == null || !contentType.TrimStart().StartsWith("multipart/", StringComparison.OrdinalIgnoreCase)) return body;
            var bm = Regex.Match(contentType, "boundary\\s*=\\s*\"?([^\";]+)\"?", RegexOptions.IgnoreCase);
            if (!bm.Success) throw new FormatException("multipart without boundary");
            byte[] delim = Encoding.ASCII.GetBytes("--" + bm.Groups[1].Value.Trim());
            var at = new List<int>();
            for (int i = IndexOf(body, delim, 0); i >= 0; i = IndexOf(body, delim, i + delim.Length)) at.Add(i);
            byte[] first = null;
            for (int k = 0; k + 1 < at.Count; k++)
            {
                int start = at[k] + delim.Length;
                int hEnd = IndexOf(body, new byte[] { 13, 10, 13, 10 }, start);
                if (hEnd < 0 || hEnd > at[k + 1]) continue;
                string headers = Encoding.UTF8.GetString(body, start, hEnd - start);
                int dStart = hEnd + 4, dEnd = at[k + 1];
                if (dEnd >= 2 && body[dEnd - 2] == 13 && body[dEnd - 1] == 10) dEnd -= 2;
                var part = new byte[Math.Max(0, dEnd - dStart)];
                Array.Copy(body, dStart, part, 0, part.Length);
                var nm = Regex.Match(headers, "(?:^|[;\\s])name\\s*=\\s*\"?([^\";\\r\\n]*)\"?", RegexOptions.IgnoreCase);
                if (nm.Success && nm.Groups[1].Value.Trim() == "xml_file") return part;
                if (first == null) first = part;
            }
            return first ?? throw new FormatException("no xml_file part in the multipart body");
        }

        static int IndexOf(byte[] hay, byte[] needle, int from)
        {
            for (int i = from; i <= hay.Length - needle.Length; i++)
            {
                int j = 0;
                while (j < needle.Length && hay[i + j] == needle[j]) j++;
                if (j == needle.Length) return i;
            }
            return -1;
        }

        static XDocument ParseXml(byte[] b)
        {
            string s;
            try { s = new UTF8Encoding(false, true).GetString(b); }
            catch (DecoderFallbackException) { using (var ms = new MemoryStream(b)) return XDocument.Load(ms); }
            return XDocument.Parse(s.TrimStart('\uFEFF', ' ', '\t', '\r', '\n'));
        }

        // ---------------------------------------------------------------- reading requests

        static string V(XElement e, string local) => e.Descendants().FirstOrDefault(x => x.Name.LocalName == local)?.Value.Trim();

        static Dictionary<string, string> Params(XElement e)
        {
            var d = new Dictionary<string, string>();
            foreach (var p in e.Descendants().Where(x => x.Name.LocalName == "Parameter"))
            {
                string n = p.Elements().FirstOrDefault(x => x.Name.LocalName == "Name")?.Value.Trim();
                if (n != null) d[n] = p.Elements().FirstOrDefault(x => x.Name.LocalName == "Value")?.Value.Trim() ?? "";
            }
            return d;
        }

        static List<Pos> Positions(XElement docEl, params string[] f2Names) =>
            docEl.Descendants().Where(x => x.Name.LocalName == "Position").Select(p => new Pos
            {
                El = p,
                Identity = V(p, "Identity"),
                Qty = V(p, "Quantity") is string q ? Num(q) : 0,
                F2 = f2Names.Select(n => V(p, n)).FirstOrDefault(v => v != null),
                AlcCode = V(p, "AlcCode") ?? V(p, "ProductCode"),
                Marks = p.Descendants().Where(x => x.Name.LocalName == "amc").Select(x => x.Value.Trim()).ToList()
            }).ToList();

        // ---------------------------------------------------------------- answers

        /// <summary>The reply documents for a request, or null for a document type it doesn't know.</summary>
        List<Out> Handle(string t, XElement el, string tid)
        {
            var p = Params(el);
            string Get(string n) => p.TryGetValue(n, out var v) ? v : null;
            switch (t)
            {
                case "QueryRests": return One("ReplyRests", Rests(1));
                case "QueryRests_v2": return One("ReplyRests_v2", Rests(2));
                case "QueryRests_v3": return One("ReplyRests_v3", Rests(3));
                case "QueryRestsShop_v2": return One("ReplyRestsShop_v2", RestsShop());
                case "QueryRests_Mini": return One("ReplyRests_Mini", RestsMini());
                case "QueryRestsShop_Mini": return One("ReplyRestsShop_Mini", RestsShopMini());
                case "QueryNATTN": return One("ReplyNoAnswerTTN", NoAnswerTtn(Get("КОД") ?? org.Id));
                case "QueryClients_v2": return One("ReplyClient_v2", Clients(Get("СИО"), Get("ИНН")));
                case "QueryForm2History":
                case "QueryHistoryFormB": return Form2History(Get("RFB"), tid, t);
                case "QueryRestBCode": return One("ReplyRestBCode_v2", RestBCode(Get("ФОРМА2")));
                case "QueryResendDoc": return ResendDoc(Get("WBREGID"), tid, t);
                case "WayBillAct": return WayBillAct(el, tid, t, 1);
                case "WayBillAct_v2": return WayBillAct(el, tid, t, 2);
                case "WayBillAct_v3": return WayBillAct(el, tid, t, 3);
                case "WayBillAct_v4": return WayBillAct(el, tid, t, 4);
                case "TransferToShop": return Act(tid, t, el, TransferToShop);
                case "ActWriteOff_v3":
                case "ActWriteOff_v4": return Act(tid, t, el, WriteOff);
                case "ActWriteOffShop_v2": return Act(tid, t, el, WriteOffShop);
                case "ActChargeOnShop_v2": return Act(tid, t, el, ChargeOnShop);
                case "ActUnFixBarCode": return Act(tid, t, el, UnFixBarCode);
                default: return null;
            }
        }

        static List<Out> One(string type, string body) => new List<Out> { new Out(type, body) };

        static string Esc(object v) => (Convert.ToString(v, Inv) ?? "").Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
        static string E(string tag, object v) => "<" + tag + ">" + Esc(v) + "</" + tag + ">";
        static string X(string prefix, string local) => " xmlns:" + prefix + "=\"" + (local.StartsWith("http") ? local : Wegais + local) + "\"";
        static string Now() => DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", Inv);

        string Doc(string type, string nss, string inner, string attrs = "") =>
            "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"no\"?>\n<ns:Documents Version=\"1.0\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:ns=\"" + NsDoc + "\"" + nss + ">\n" +
            "<ns:Owner><ns:FSRAR_ID>" + org.Id + "</ns:FSRAR_ID></ns:Owner>\n<ns:Document><ns:" + type + attrs + ">\n" + inner + "\n</ns:" + type + "></ns:Document>\n</ns:Documents>\n";

        string TicketDoc(string tid, string docType, string regId, string result) =>
            Doc("Ticket", X("tc", NsTicket), E("tc:TicketDate", Now()) + E("tc:DocId", tid) + E("tc:TransportId", tid) +
                E("tc:RegID", regId ?? "") + E("tc:DocType", docType) + "\n" + result);

        string Interim(string tid, string docType) => TicketDoc(tid, docType, "",
            "<tc:Result>" + E("tc:Conclusion", "Accepted") + E("tc:ConclusionDate", Now()) + E("tc:Comments", "Документ успешно принят.") + "</tc:Result>");

        string Final(string tid, string docType, string regId, bool ok, string comment) => TicketDoc(tid, docType, regId,
            "<tc:OperationResult>" + E("tc:OperationName", docType) + E("tc:OperationResult", ok ? "Accepted" : "Rejected") +
            E("tc:OperationDate", Now()) + E("tc:OperationComment", comment) + "</tc:OperationResult>");

        string RestsDate()
        {
            var now = DateTime.Now;
            now = new DateTime(now.Ticks - now.Ticks % TimeSpan.TicksPerMillisecond);
            if (now <= lastRests) now = lastRests.AddMilliseconds(1);
            lastRests = now;
            return now.ToString("yyyy-MM-ddTHH:mm:ss.fff", Inv);
        }

        string Ul(string id)
        {
            var p = FindOrg(id) ?? new Partner { Id = id, FullName = id, ShortName = id };
            return "<oref:UL>" + E("oref:INN", p.Inn) + E("oref:KPP", p.Kpp) + E("oref:ClientRegId", p.Id) + E("oref:FullName", p.FullName) +
                   E("oref:ShortName", p.ShortName) + "<oref:address>" + E("oref:Country", p.Country) + E("oref:RegionCode", p.Region) +
                   E("oref:description", p.Address) + "</oref:address></oref:UL>";
        }

        string ProductXml(string alc, bool v1 = false)
        {
            var p = products.TryGetValue(alc, out var x) ? x : new Product { AlcCode = alc, FullName = alc, AlcVolume = "0", VCode = "" };
            return E("pref:FullName", p.FullName) + E("pref:AlcCode", p.AlcCode) + (p.Capacity != null ? E("pref:Capacity", p.Capacity) : "") +
                   (v1 ? "" : E("pref:UnitType", p.Capacity != null ? "Packed" : "Unpacked")) + E("pref:AlcVolume", p.AlcVolume) +
                   E("pref:ProductVCode", p.VCode) + "<pref:Producer>" + Ul(p.Producer) + "</pref:Producer>";
        }

        string Rests(int v)
        {
            string type = v == 1 ? "ReplyRests" : "ReplyRests_v" + v;
            string nss = X("rst", type) + X("pref", v == 1 ? "ProductRef" : "ProductRef_v2") + X("oref", v == 1 ? "ClientRef" : "ClientRef_v2");
            var sb = new StringBuilder(E("rst:RestsDate", RestsDate()) + "\n<rst:Products>\n");
            foreach (var s in reg1.Where(s => s.Qty > 0))
                sb.Append("<rst:StockPosition>").Append(E("rst:Quantity", Q(s.Qty)))
                  .Append(E(v == 1 ? "rst:InformARegId" : "rst:InformF1RegId", s.F1)).Append(E(v == 1 ? "rst:InformBRegId" : "rst:InformF2RegId", s.F2))
                  .Append("<rst:Product>").Append(ProductXml(s.AlcCode, v == 1)).Append("</rst:Product></rst:StockPosition>\n");
            return Doc(type, nss, sb.Append("</rst:Products>").ToString());
        }

        string RestsShop()
        {
            var sb = new StringBuilder(E("rst:RestsDate", RestsDate()) + "\n<rst:Products>\n");
            foreach (var s in reg2)
                sb.Append("<rst:ShopPosition>").Append(E("rst:Quantity", Q(s.Qty))).Append("<rst:Product>").Append(ProductXml(s.AlcCode))
                  .Append("</rst:Product></rst:ShopPosition>\n");
            return Doc("ReplyRestsShop_v2", X("rst", "ReplyRestsShop_v2") + X("pref", "ProductRef_v2") + X("oref", "ClientRef_v2"), sb.Append("</rst:Products>").ToString());
        }

        string RestsMini()
        {
            var sb = new StringBuilder(E("rst:RestsDate", RestsDate()) + "\n<rst:Products>\n");
            foreach (var s in reg1.Where(s => s.Qty > 0))
                sb.Append("<rst:StockPosition>").Append(E("rst:Quantity", Q(s.Qty))).Append(E("rst:Inform1RegId", s.F1))
                  .Append(E("rst:Inform2RegId", s.F2)).Append(E("rst:AlcCode", s.AlcCode)).Append("</rst:StockPosition>\n");
            return Doc("ReplyRests_Mini", X("rst", "ReplyRests_Mini"), sb.Append("</rst:Products>").ToString());
        }

        string RestsShopMini()
        {
            var sb = new StringBuilder(E("rst:RestsDate", RestsDate()) + "\n<rst:Products>\n");
            foreach (var s in reg2)
                sb.Append("<rst:ShopPosition>").Append(E("rst:Quantity", Q(s.Qty))).Append(E("rst:AlcCode", s.AlcCode)).Append("</rst:ShopPosition>\n");
            return Doc("ReplyRestsShop_Mini", X("rst", "ReplyRestsShop_Mini"), sb.Append("</rst:Products>").ToString());
        }

        string NoAnswerTtn(string consignee)
        {
            var sb = new StringBuilder(E("ttn:Consignee", consignee) + E("ttn:ReplyDate", Now()) + "\n<ttn:ttnlist>\n");
            if (consignee == org.Id)
                foreach (var w in waybills.Where(w => !w.Answered))
                    sb.Append("<ttn:NoAnswer>").Append(E("ttn:WbRegID", w.RegId)).Append(E("ttn:ttnNumber", w.Number))
                      .Append(E("ttn:ttnDate", w.Date)).Append(E("ttn:Shipper", w.Shipper)).Append("</ttn:NoAnswer>\n");
            return Doc("ReplyNoAnswerTTN", X("ttn", "ReplyNoAnswerTTN"), sb.Append("</ttn:ttnlist>").ToString());
        }

        string Clients(string fsrarId, string inn)
        {
            var found = new[] { org }.Concat(partners).Where(p => (fsrarId != null && p.Id == fsrarId) || (inn != null && p.Inn == inn)).ToList();
            var sb = new StringBuilder("<rc:Products>\n");
            foreach (var p in found)
                sb.Append("<rc:Client><oref:OrgInfoV2>").Append(Ul(p.Id)).Append("</oref:OrgInfoV2>")
                  .Append(E("oref:State", "Действующий")).Append(p.VersionWB != null ? E("oref:VersionWB", p.VersionWB) : "").Append("</rc:Client>\n");
            return Doc("ReplyClient_v2", X("rc", "ReplyClient_v2") + X("oref", "ClientRef_v2"), sb.Append("</rc:Products>").ToString());
        }

        List<Out> Form2History(string f2, string tid, string t)
        {
            if (FindStock(f2) == null && !history.Any(h => h.F2 == f2))
                return One("Ticket", Final(tid, t, f2, false, "Справка 2 " + (f2 ?? "(не указана)") + " организации " + org.Id + " не найдена"));
            var sb = new StringBuilder(E("rhf2:InformF2RegId", f2) + "\n<rhf2:HistoryF2>\n");
            foreach (var h in history.Where(h => h.F2 == f2))
                sb.Append("<rhf2:step>").Append(E("rhf2:OperationB", h.OperationB)).Append(E("rhf2:Quantity", Q(h.Qty))).Append(E("rhf2:DocType", h.DocType))
                  .Append(E("rhf2:DocId", h.DocId)).Append(E("rhf2:OperDate", h.OperDate)).Append("</rhf2:step>\n");
            return One("ReplyForm2History", Doc("ReplyForm2History", X("rhf2", "ReplyForm2History"), sb.Append("</rhf2:HistoryF2>").ToString()));
        }

        string RestBCode(string f2)
        {
            var s = FindStock(f2);
            var sb = new StringBuilder(E("rbc:RestsDate", Now()) + E("rbc:Inform2RegId", f2) + "\n<rbc:MarkInfo>\n");
            if (s != null && s.Accounting == "piece")
                foreach (var m in s.Marks) sb.Append("<ce:amccat>").Append(E("ce:amc", m)).Append("</ce:amccat>\n");
            return Doc("ReplyRestBCode_v2", X("rbc", "ReplyRestBCode_v2") + X("ce", "CommonV3"), sb.Append("</rbc:MarkInfo>").ToString());
        }

        string QueryFilter(XElement el)
        {
            var marks = el.DescendantsAndSelf().Where(x => x.Name.LocalName == "bc").Select(x => x.Value.Trim()).Where(x => x != "").ToList();
            var held = new HashSet<string>(reg1.SelectMany(s => s.Marks));
            var missing = marks.Where(m => !held.Contains(m)).Distinct().ToList();
            string inner = missing.Count == 0
                ? E("Result", "Проверка пройдена") + E("Count", marks.Count)
                : E("Result", "Штрихкод не найден") + string.Concat(missing.Select(m => E("bc", m)));
            return Doc("ReplyFilter", "", inner, " xmlns=\"http://fsrar.ru/WEGAIS/ReplyFilter\"");
        }

        List<Out> ResendDoc(string regId, string tid, string t)
        {
            var w = waybills.FirstOrDefault(x => x.RegId == regId);
            if (w == null)
                return One("Ticket", Final(tid, t, regId, false, "Документ " + (regId ?? "(не указан)") + " не найден. Повторите запрос через некоторое время"));
            return new List<Out> {
                new Out("Ticket", Final(tid, t, regId, true, "Запрос успешно обработан: накладная " + regId + " будет отправлена повторно")),
                new Out("WayBill_v4", WayBillDoc(w), Guid.NewGuid().ToString("D")) };
        }

        string WayBillDoc(WayBill w)
        {
            var sb = new StringBuilder(E("wb:Identity", w.RegId) + "\n<wb:Header>" + E("wb:NUMBER", w.Number) + E("wb:Date", w.Date) +
                E("wb:ShippingDate", w.Date) + E("wb:Type", "WBInvoiceFromMe") + "<wb:Shipper>" + Ul(w.Shipper) + "</wb:Shipper><wb:Consignee>" +
                Ul(org.Id) + "</wb:Consignee>" + E("wb:WBRegId", w.RegId) + "</wb:Header>\n<wb:Content>\n");
            foreach (var p in w.Positions)
            {
                sb.Append("<wb:Position>").Append(E("wb:Identity", p.Identity)).Append("<wb:Product>").Append(ProductXml(p.AlcCode)).Append("</wb:Product>")
                  .Append(E("wb:Quantity", Q(p.Qty))).Append(E("wb:Price", p.Price)).Append(E("wb:FARegId", p.F1)).Append("<wb:InformF2>").Append(E("ce:F2RegId", p.F2));
                if (p.Marks.Count > 0)
                    sb.Append("<ce:MarkInfo><ce:boxpos><ce:boxnumber>1</ce:boxnumber><ce:amclist>").Append(string.Concat(p.Marks.Select(m => E("ce:amc", m))))
                      .Append("</ce:amclist></ce:boxpos></ce:MarkInfo>");
                sb.Append("</wb:InformF2></wb:Position>\n");
            }
            return Doc("WayBill_v4", X("wb", "TTNSingle_v4") + X("ce", "CommonV3") + X("pref", "ProductRef_v2") + X("oref", "ClientRef_v2"), sb.Append("</wb:Content>").ToString());
        }

        List<Out> WayBillAct(XElement el, string tid, string t, int ver)
        {
            string regId = V(el, "WBRegId"), isAccept = V(el, "IsAccept") ?? "Accepted";
            var w = waybills.FirstOrDefault(x => x.RegId == regId);
            string text; bool ok = false;
            if (w == null) text = "ТТН " + (regId ?? "(не указана)") + " не найдена среди накладных получателя " + org.Id;
            else if (w.Answered) text = "Вами уже высылался акт на данную ТТН " + regId;
            else if (w.Version != ver) text = "Документ " + t + " не соответствует версии формата накладной " + regId + " (WayBill_v" + w.Version + ")";
            else if (isAccept == "Rejected") { w.Answered = true; text = "Накладная " + regId + " отклонена получателем"; ok = true; }
            else
            {
                w.Answered = true;
                foreach (var p in w.Positions)
                {
                    reg1.Add(new Stock { F1 = p.F1, F2 = p.F2, AlcCode = p.AlcCode, Qty = p.Qty, Accounting = p.Accounting, Marks = p.Marks.ToList() });
                    AddStep(p.F2, "Приход по ТТН", p.Qty, "WayBill_v" + w.Version, regId);
                }
                ok = true;
                text = "Накладная " + regId + " подтверждена";
            }
            return One("Ticket", Final(tid, t, regId, ok, text));
        }

        /// <summary>An act checked by its rule: the rule throws Refusal (nothing changed) or applies and returns the text.</summary>
        List<Out> Act(string tid, string t, XElement el, Func<XElement, string, string> rule)
        {
            string text; bool ok;
            try { text = rule(el, t); ok = true; }
            catch (Refusal r) { text = r.Message; ok = false; }
            return One("Ticket", Final(tid, t, ok ? "ACT-" + (++regCounter).ToString("D10", Inv) : "", ok, text));
        }

        static string ActNumber(XElement el) => V(el, "TransferNumber") ?? V(el, "ActNumber") ?? V(el, "Number") ?? "";

        Stock Need(Pos p)
        {
            var s = FindStock(p.F2);
            if (s == null) throw new Refusal("Необеспеченный расход: справка 2 " + (p.F2 ?? "(не указана)") + " не числится на остатках (позиция " + p.Identity + ")");
            if (p.Qty <= 0) throw new Refusal("Количество в позиции " + p.Identity + " должно быть больше нуля");
            return s;
        }

        static string Blocked(string f2) => "Операции по справке 2 " + f2 + ": возможность движения ограничена (справка заблокирована)";

        string TransferToShop(XElement el, string t)
        {
            var ps = Positions(el, "F2RegId", "Inform2RegId");
            var total = ps.GroupBy(p => p.F2 ?? "").ToDictionary(g => g.Key, g => g.Sum(p => p.Qty));
            var used = new Dictionary<string, decimal>();
            foreach (var p in ps)
            {
                var s = Need(p);
                if (s.Blocked) throw new Refusal(Blocked(p.F2));
                used[p.F2] = (used.TryGetValue(p.F2, out var u) ? u : 0) + p.Qty;
                if (used[p.F2] > s.Qty || (p.AlcCode != null && p.AlcCode != s.AlcCode))
                    throw new Refusal("Необеспеченный расход по справке 2 " + p.F2 + " (алкокод " + (p.AlcCode ?? s.AlcCode) + "): запрошено " + Q(used[p.F2]) + ", на остатке " + Q(p.AlcCode != null && p.AlcCode != s.AlcCode ? 0 : s.Qty));
                if (s.Accounting == "piece")
                    throw new Refusal("Запрещено передавать в торговый зал продукцию поштучного учёта (справка 2 " + p.F2 + ")");
                if (s.Accounting == "volume" && total[p.F2] < s.Qty)
                    throw new Refusal("Перевод продукции в торговый зал возможен только в случае передачи всего остатка по справке 2 " + p.F2 + " (" + Q(s.Qty) + "), запрошено " + Q(total[p.F2]));
            }
            foreach (var p in ps)
            {
                var s = FindStock(p.F2);
                s.Qty -= p.Qty;
                FindShop(s.AlcCode, true).Qty += p.Qty;
                AddStep(p.F2, "Передача в торговый зал", p.Qty, t, ActNumber(el));
            }
            return "Документ " + t + " № " + ActNumber(el) + " проведен: продукция передана в торговый зал";
        }

        string WriteOff(XElement el, string t)
        {
            var ps = Positions(el, "F2RegId", "Inform2RegId");
            var used = new Dictionary<string, decimal>();
            var marksUsed = new HashSet<string>();
            foreach (var p in ps)
            {
                var s = Need(p);
                if (s.Blocked) throw new Refusal(Blocked(p.F2));
                used[p.F2] = (used.TryGetValue(p.F2, out var u) ? u : 0) + p.Qty;
                if (used[p.F2] > s.Qty)
                    throw new Refusal("Необеспеченный расход по справке 2 " + p.F2 + ": запрошено " + Q(used[p.F2]) + ", на остатке " + Q(s.Qty));
                foreach (var m in p.Marks)
                    if (!s.Marks.Contains(m) || !marksUsed.Add(m))
                        throw new Refusal("Необеспеченный расход: марка " + m + " не числится на справке 2 " + p.F2);
            }
            foreach (var p in ps)
            {
                var s = FindStock(p.F2);
                s.Qty -= p.Qty;
                s.Marks.RemoveAll(p.Marks.Contains);
                AddStep(p.F2, "Списание", p.Qty, t, ActNumber(el));
            }
            return "Акт списания № " + ActNumber(el) + " проведен, продукция списана с остатков";
        }

        string WriteOffShop(XElement el, string t)
        {
            var ps = Positions(el);
            var used = new Dictionary<string, decimal>();
            foreach (var p in ps)
            {
                if (p.AlcCode == null) throw new FormatException("Position " + p.Identity + " without AlcCode");
                if (p.Qty <= 0) throw new Refusal("Количество в позиции " + p.Identity + " должно быть больше нуля");
                used[p.AlcCode] = (used.TryGetValue(p.AlcCode, out var u) ? u : 0) + p.Qty;
                decimal held = FindShop(p.AlcCode, false)?.Qty ?? 0;
                if (used[p.AlcCode] > held)
                    throw new Refusal("Необеспеченный расход в торговом зале по алкокоду " + p.AlcCode + ": запрошено " + Q(used[p.AlcCode]) + ", на остатке " + Q(held));
            }
            foreach (var p in ps) FindShop(p.AlcCode, false).Qty -= p.Qty;
            return "Акт списания из торгового зала № " + ActNumber(el) + " проведен";
        }

        string ChargeOnShop(XElement el, string t)
        {
            var ps = Positions(el);
            foreach (var p in ps)
            {
                if (p.AlcCode == null) throw new FormatException("Position " + p.Identity + " without AlcCode");
                if (p.Qty <= 0) throw new Refusal("Количество в позиции " + p.Identity + " должно быть больше нуля");
            }
            foreach (var p in ps)
            {
                if (!products.ContainsKey(p.AlcCode))
                {
                    var prod = p.El.Descendants().FirstOrDefault(x => x.Name.LocalName == "Product") ?? p.El;
                    var producer = prod.Descendants().FirstOrDefault(x => x.Name.LocalName == "Producer");
                    string pid = producer != null ? V(producer, "ClientRegId") : null;
                    if (pid != null && FindOrg(pid) == null)
                        partners.Add(new Partner { Id = pid, Inn = V(producer, "INN"), Kpp = V(producer, "KPP"), FullName = V(producer, "FullName") ?? pid,
                            ShortName = V(producer, "ShortName") ?? V(producer, "FullName") ?? pid, Country = V(producer, "Country") ?? "643",
                            Region = V(producer, "RegionCode"), Address = V(producer, "description") });
                    products[p.AlcCode] = new Product { AlcCode = p.AlcCode, FullName = V(prod, "FullName") ?? p.AlcCode, AlcVolume = V(prod, "AlcVolume") ?? "0",
                        Capacity = V(prod, "UnitType") == "Unpacked" ? null : V(prod, "Capacity"), VCode = V(prod, "ProductVCode") ?? "", Producer = pid ?? org.Id };
                }
                FindShop(p.AlcCode, true).Qty += p.Qty;
            }
            return "Акт постановки на баланс в торговом зале № " + ActNumber(el) + " проведен";
        }

        string UnFixBarCode(XElement el, string t)
        {
            var ps = Positions(el.Descendants().FirstOrDefault(x => x.Name.LocalName == "Content") ?? el, "Inform2RegId", "F2RegId")
                .Where(p => p.F2 != null || p.Marks.Count > 0).ToList();
            foreach (var p in ps)
            {
                var s = FindStock(p.F2);
                foreach (var m in p.Marks)
                    if (s == null || !s.Marks.Contains(m))
                        throw new Refusal("Необеспеченный расход: марка " + m + " не числится на справке 2 " + (p.F2 ?? "(не указана)"));
            }
            int n = 0;
            foreach (var p in ps)
            {
                n += FindStock(p.F2).Marks.RemoveAll(p.Marks.Contains);
                AddStep(p.F2, "Отвязка марок", p.Marks.Count, t, ActNumber(el));
            }
            return "Операция по маркам успешно обработана: отвязано марок " + n;
        }
    }
}

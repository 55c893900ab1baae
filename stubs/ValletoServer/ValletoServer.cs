// Stand-in for the Valleto loyalty web service, which can't be had here: an HttpListener on a
// loopback prefix answering CalraLix's calls (the shapes of src/Request.cs) with real bonus
// arithmetic in minor units. Guests come from clients.json; all other state is in memory.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace ValletoServer
{
    public class Guest
    {
        public string card { get; set; }
        public string phone { get; set; }
        public int balance { get; set; }
    }

    public class Server : IDisposable
    {
        /// <summary>A precheck: what the guest can spend or earn on one order.</summary>
        private class Check
        {
            public Guest Guest;
            public string Session;
            public int Charge, Accrual;
            public bool Spent, Settled;
        }

        private class Refusal : Exception
        {
            public Refusal(int status, string code, string clientMessage) : base(clientMessage)
            {
                Status = status;
                Code = code;
            }

            public int Status { get; }
            public string Code { get; }
        }

        private static readonly object Ok = new { code = "OK" };
        private readonly HttpListener listener = new HttpListener();
        private readonly List<Guest> guests;
        private readonly Dictionary<string, Guest> sessions = new Dictionary<string, Guest>();
        private readonly HashSet<string> unconfirmed = new HashSet<string>();
        private readonly Dictionary<string, string> codes = new Dictionary<string, string>();
        private readonly Dictionary<string, Check> checks = new Dictionary<string, Check>();
        private readonly Random random = new Random();

        public Server(string prefix, List<Guest> guests)
        {
            this.guests = guests;
            listener.Prefixes.Add(prefix);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public static void Main(string[] args)
        {
            var prefix = args.FirstOrDefault() ?? "http://127.0.0.1:5080/qring-iiko/";
            var file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "clients.json");
            using (new Server(prefix, JsonConvert.DeserializeObject<List<Guest>>(File.ReadAllText(file))))
            {
                Console.WriteLine("Valleto stand-in listening on " + prefix);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        public void Dispose() => listener.Close();

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception) when (!listener.IsListening)
                {
                    return;
                }
                var path = context.Request.Url.AbsolutePath;
                int status = 200;
                object answer;
                try
                {
                    var request = JObject.Parse(new StreamReader(context.Request.InputStream).ReadToEnd());
                    answer = Answer(path.Substring(path.LastIndexOf("/v1/") + 1), request);
                }
                catch (Exception e)
                {
                    status = (e as Refusal)?.Status ?? 400;
                    answer = new { code = (e as Refusal)?.Code ?? "BAD_REQUEST", message = e.Message, client_message = e.Message };
                }
                var body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer));
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        private object Answer(string endpoint, JObject request)
        {
            var session = (string)request["client"]?["session_id"];
            switch (endpoint)
            {
                case "v1/authorize":
                    var byPhone = (string)request["type"] == "phone";
                    var key = (string)request["key"];
                    var guest = guests.FirstOrDefault(g => (byPhone ? g.phone : g.card) == key)
                        ?? throw new Refusal(404, "CLIENT_NOT_FOUND", "Гость не найден");
                    session = Guid.NewGuid().ToString();
                    sessions.Add(session, guest);
                    if (byPhone)
                        unconfirmed.Add(session);
                    return new { code = "OK", session_id = session };
                case "v1/precheck":
                    guest = GuestOf(session);
                    var sum = (int)Math.Round(request["items"]
                        .SelectMany(item => new[] { item }.Concat(item["modifiers"] ?? new JArray()))
                        .Sum(item => (decimal)item["discountedPrice"] * (decimal)item["quantity"]));
                    var check = new Check { Guest = guest, Session = session, Accrual = sum * 5 / 100, Charge = Math.Min(guest.balance, sum / 2) };
                    var id = Guid.NewGuid().ToString();
                    checks.Add(id, check);
                    return new { code = "OK", id, client = new { session_id = session }, bonuses = new { total = guest.balance, charge = check.Charge, accrual = check.Accrual } };
                case "v1/send-code":
                    guest = GuestOf(session);
                    codes[session] = random.Next(10000).ToString("0000");
                    Console.WriteLine($"SMS to {guest.phone}: code {codes[session]}");
                    return Ok;
                case "v1/verify-code":
                    GuestOf(session);
                    if (!codes.TryGetValue(session, out var code) || code != (string)request["code"])
                        throw new Refusal(400, "WRONG_CODE", "Неверный код");
                    unconfirmed.Remove(session);
                    return Ok;
                case "v1/bonus-pay":
                    check = OpenCheck(request, session);
                    if (unconfirmed.Contains(session))
                        throw new Refusal(403, "CODE_REQUIRED", "Подтвердите списание кодом из смс");
                    check.Spent = true;
                    return Ok;
                case "v1/cancel-bonus-pay":
                    OpenCheck(request, session).Spent = false;
                    return Ok;
                case "v1/pay":
                    check = OpenCheck(request, session);
                    check.Guest.balance += check.Spent ? -check.Charge : check.Accrual;
                    check.Settled = true;
                    return new
                    {
                        code = "OK",
                        receipt_rows = new object[]
                        {
                            new { type = "center", text = "VALLETO" },
                            new { type = "pair", left = check.Spent ? "Списано:" : "Начислено:", right = Roubles(check.Spent ? check.Charge : check.Accrual) },
                            new { type = "pair", left = "Баланс:", right = Roubles(check.Guest.balance) },
                            new { type = "left", text = "Спасибо!" },
                        }
                    };
                case "v1/refund":
                    check = CheckOf(request);
                    if (check.Settled)
                        check.Guest.balance -= check.Spent ? -check.Charge : check.Accrual;
                    checks.Remove((string)request["id"]);
                    return Ok;
                default:
                    throw new Refusal(404, "NOT_FOUND", "Нет метода " + endpoint);
            }
        }

        private Guest GuestOf(string session) =>
            session != null && sessions.TryGetValue(session, out var guest) ? guest : throw new Refusal(404, "SESSION_NOT_FOUND", "Сессия не найдена");

        private Check CheckOf(JObject request) =>
            checks.TryGetValue((string)request["id"] ?? "", out var check) ? check : throw new Refusal(404, "PRECHECK_NOT_FOUND", "Чек не найден");

        /// <summary>The session's precheck that is not settled yet.</summary>
        private Check OpenCheck(JObject request, string session)
        {
            var check = CheckOf(request);
            if (check.Session != session)
                throw new Refusal(403, "WRONG_SESSION", "Чек другого гостя");
            if (check.Settled)
                throw new Refusal(409, "ALREADY_PAID", "Чек уже оплачен");
            return check;
        }

        private static string Roubles(int minorUnits) => (minorUnits / 100m).ToString("0.00");
    }
}

// Stand-in for the servers that the account panel talks to: the Norvelin SDK server, the Garnorex auth server
// (auth.example/getAsoid) and the account-change server (accountchange.example:5000/api/Account). Clients reach
// it as their HTTP proxy, and it serves each request by the last part of its path. Users live in memory; one
// demo user is there from the start. Start: dotnet run --project stubs/Server -- 127.0.0.1:8080
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class StandInServer
{
    public const long DemoPhone = 13800138000;
    public const string DemoPassword = "norvelin";
    // The secret that the game's code holds for the asoid hash, as it holds it.
    private const string HashSalt = "<HASH_SALT>";

    private class User
    {
        public long id;
        public string password;
    }

    private readonly TcpListener listener;
    private readonly Dictionary<long, User> users = new Dictionary<long, User>();
    private readonly Dictionary<string, (string userid, string platform)> tokens = new Dictionary<string, (string, string)>();
    private readonly HashSet<string> bound = new HashSet<string>();
    private long nextUserId = 10001;
    // The verification codes sent, by phone: the SMS stand-in, also printed.
    public readonly Dictionary<long, string> Codes = new Dictionary<long, string>();

    public StandInServer(IPEndPoint endPoint)
    {
        users[DemoPhone] = new User { id = 10000, password = DemoPassword };
        listener = new TcpListener(endPoint);
        listener.Start();
        Task.Run(Accept);
    }

    public IPEndPoint EndPoint => (IPEndPoint)listener.LocalEndpoint;

    public static void Main(string[] args)
    {
        StandInServer server = new StandInServer(IPEndPoint.Parse(args.Length > 0 ? args[0] : "127.0.0.1:8080"));
        Console.WriteLine("stand-in servers at http://" + server.EndPoint + " (demo user " + DemoPhone + " / " + DemoPassword + ")");
        Thread.Sleep(Timeout.Infinite);
    }

    // The Garnorex id (asoid) of a platform user.
    public static string GarnorexId(string userid)
    {
        return "GX" + userid;
    }

    private async Task Accept()
    {
        while (true)
        {
            TcpClient client = await listener.AcceptTcpClientAsync();
            _ = Task.Run(() => Serve(client));
        }
    }

    private void Serve(TcpClient client)
    {
        using (client)
        using (NetworkStream stream = client.GetStream())
        {
            string[] requestLine = ReadLine(stream).Split(' ');
            int length = 0;
            for (string header = ReadLine(stream); header != string.Empty; header = ReadLine(stream))
            {
                if (header.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                {
                    length = int.Parse(header.Substring(15));
                }
            }
            byte[] body = new byte[length];
            stream.ReadExactly(body);
            string path = new Uri(new Uri("http://localhost"), requestLine[1]).AbsolutePath;
            string answer;
            lock (users)
            {
                answer = Answer(path.Substring(path.LastIndexOf('/') + 1), Encoding.UTF8.GetString(body));
            }
            byte[] content = Encoding.UTF8.GetBytes(answer ?? "not found");
            byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 " + (answer == null ? "404 Not Found" : "200 OK")
                + "\r\nContent-Type: text/plain; charset=utf-8\r\nContent-Length: " + content.Length + "\r\nConnection: close\r\n\r\n");
            stream.Write(head);
            stream.Write(content);
        }
    }

    private static string ReadLine(Stream stream)
    {
        StringBuilder line = new StringBuilder();
        for (int b = stream.ReadByte(); b >= 0 && b != '\n'; b = stream.ReadByte())
        {
            if (b != '\r')
            {
                line.Append((char)b);
            }
        }
        return line.ToString();
    }

    private string Answer(string name, string body)
    {
        switch (name)
        {
            case "logon": return Logon(JObject.Parse(body)["data"]);
            case "verification": return Verification((long)JObject.Parse(body)["data"]["mobilephone"]);
            case "register": return Register(JObject.Parse(body)["data"]);
            case "changepwd": return ChangePassword(JObject.Parse(body)["data"]);
            case "signalipay": return SignAliOrder(JObject.Parse(body)["data"]);
            case "signwxpay": return SignWxOrder(JObject.Parse(body)["data"]);
            case "garnorextoken": return GarnorexToken(JObject.Parse(body));
            case "getAsoid": return Asoid(HttpUtility.ParseQueryString(body));
            case "Account": return ChangeAccount(HttpUtility.ParseQueryString(body));
            default: return null;
        }
    }

    private static string Json(object answer)
    {
        return JsonConvert.SerializeObject(answer);
    }

    private static string Fail(int errcode)
    {
        return Json(new { result = "FAIL", errcode });
    }

    private static string Success(User user)
    {
        return Json(new { result = "SUCCESS", errcode = 0, response = new { userid = user.id, token = Guid.NewGuid().ToString("N") } });
    }

    private string Logon(JToken data)
    {
        User user;
        if (!users.TryGetValue((long)data["mobilephone"], out user))
        {
            return Fail(107);
        }
        return user.password == (string)data["userpwd"] ? Success(user) : Fail(105);
    }

    private string Verification(long phone)
    {
        if (phone.ToString().Length != 11)
        {
            return Json(new { errcode = "isv.MOBILE_NUMBER_ILLEGAL" });
        }
        Codes[phone] = RandomNumberGenerator.GetInt32(1000000).ToString("D6");
        Console.WriteLine("SMS to " + phone + ": your verification code is " + Codes[phone]);
        return Json(new { errcode = "isv.BUSINESS_OK" });
    }

    private bool CodeFits(long phone, JToken data)
    {
        string code;
        return Codes.TryGetValue(phone, out code) && code == (string)data["verifycode"];
    }

    private string Register(JToken data)
    {
        long phone = (long)data["mobilephone"];
        if (users.ContainsKey(phone))
        {
            return Fail(102);
        }
        if (!CodeFits(phone, data))
        {
            return Fail(112);
        }
        User user = users[phone] = new User { id = nextUserId++, password = (string)data["userpwd"] };
        return Success(user);
    }

    private string ChangePassword(JToken data)
    {
        User user;
        if (!users.TryGetValue((long)data["mobilephone"], out user))
        {
            return Fail(107);
        }
        if (!CodeFits((long)data["mobilephone"], data))
        {
            return Fail(112);
        }
        user.password = (string)data["userpwd"];
        return Json(new { result = "SUCCESS", errcode = 0 });
    }

    private static bool IsPrice(JToken order)
    {
        decimal price;
        return decimal.TryParse((string)order["total_fee"], NumberStyles.Number, CultureInfo.InvariantCulture, out price);
    }

    private static string Sign(string text)
    {
        return Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(text)));
    }

    private static string SignAliOrder(JToken order)
    {
        return Json(new { sign = IsPrice(order) ? Sign(order.ToString(Formatting.None)) : null });
    }

    private static string SignWxOrder(JToken order)
    {
        if (!IsPrice(order))
        {
            return Json(new { retmsg = "total_fee is not a number" });
        }
        string prepayid = "wx" + Guid.NewGuid().ToString("N");
        string noncestr = Guid.NewGuid().ToString("N");
        long timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        return Json(new
        {
            appid = "wx-stand-in",
            partnerid = "1900000001",
            prepayid,
            noncestr,
            timestamp,
            package = "Sign=WXPay",
            sign = Sign(prepayid + noncestr + timestamp + order.ToString(Formatting.None)),
        });
    }

    private string GarnorexToken(JObject request)
    {
        string userid = (string)request["userid"];
        if (string.IsNullOrEmpty(userid))
        {
            return string.Empty;
        }
        string token = Guid.NewGuid().ToString("N");
        tokens[token] = (userid, (string)request["platform"]);
        return token;
    }

    // The asoid for a token this server issued, when the hash fits the token's user.
    private string Asoid(System.Collections.Specialized.NameValueCollection form)
    {
        (string userid, string platform) owner;
        if (!tokens.TryGetValue(form["at"] ?? string.Empty, out owner))
        {
            return string.Empty;
        }
        byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(owner.platform + "_" + owner.userid + HashSalt));
        return form["hash"] == Convert.ToHexString(hash).ToLowerInvariant() ? GarnorexId(owner.userid) : string.Empty;
    }

    private bool TokenFits(string token, string garnorexId)
    {
        (string userid, string platform) owner;
        return tokens.TryGetValue(token, out owner) && GarnorexId(owner.userid) == garnorexId;
    }

    private string ChangeAccount(System.Collections.Specialized.NameValueCollection form)
    {
        string oldId = form["oldId"], oldToken = form["oldToken"], newId = form["newId"], newToken = form["newToken"];
        if (string.IsNullOrEmpty(oldId) || string.IsNullOrEmpty(oldToken) || string.IsNullOrEmpty(newId) || string.IsNullOrEmpty(newToken))
        {
            return "1";
        }
        if (oldId == newId)
        {
            return "2";
        }
        if (!TokenFits(oldToken, oldId))
        {
            return "3";
        }
        if (!TokenFits(newToken, newId))
        {
            return "4";
        }
        return bound.Add(newId) ? "0" : "6";
    }
}

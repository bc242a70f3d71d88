/*
 * Replacement of the organisers' web service, which can't be had here. It keeps data.json
 * (version, users with password and their organisers, lots, applicants, steps) in memory, listens
 * on a loopback prefix and answers the calls the scripts make. Sign-in is a plain stand-in: random
 * tokens kept in memory, 14 days' expiry. E-mail is a plain stand-in: the message goes to a file
 * in the outbox folder.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Web;

public class Server : IDisposable
{
    private static readonly string[] idKeys = { "ApplicantId", "ApplicantIndividId", "ApplicantIndividFirmId" };
    private readonly HttpListener listener = new HttpListener();
    private readonly JsonObject data;
    private readonly Dictionary<string, JsonObject> tokens = new Dictionary<string, JsonObject>();

    public string Outbox { get; }

    public Server(string dataFile, string outbox = null)
    {
        data = JsonNode.Parse(File.ReadAllText(dataFile)).AsObject();
        Outbox = outbox ?? Path.Combine(Path.GetTempPath(), "AuctionServer-outbox");
    }

    public static void Main(string[] args)
    {
        string prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:5080/";
        if (!new Uri(prefix).IsLoopback)
        {
            Console.Error.WriteLine("the prefix must be a loopback address");
            return;
        }
        Server server = new Server(args.Length > 1 ? args[1] : "data.json", args.Length > 2 ? args[2] : null);
        server.Start(prefix);
        Console.WriteLine("listening on " + prefix + ", outbox " + server.Outbox);
        Thread.Sleep(Timeout.Infinite);
    }

    public void Start(string prefix)
    {
        listener.Prefixes.Add(prefix);
        listener.Start();
        new Thread(Loop) { IsBackground = true }.Start();
    }

    public void Dispose()
    {
        listener.Close();
    }

    private void Loop()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = listener.GetContext();
            }
            catch (Exception)
            {
                return;
            }
            int status;
            string body;
            lock (data)
            {
                try
                {
                    (status, body) = Route(context.Request);
                }
                catch (Exception e)
                {
                    (status, body) = (400, Message("The request is invalid: " + e.Message));
                }
            }
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = status;
            context.Response.ContentType = body.StartsWith("{") || body.StartsWith("[") ? "application/json; charset=utf-8" : "text/plain; charset=utf-8";
            context.Response.OutputStream.Write(bytes);
            context.Response.Close();
        }
    }

    private static string Message(string text)
    {
        return new JsonObject { ["Message"] = text }.ToJsonString();
    }

    /// <summary>
    /// Paths may come with a doubled slash, and the method is not looked at: POST may carry
    /// X-HTTP-Method-Override: PUT, and GET carries it too.
    /// </summary>
    private (int, string) Route(HttpListenerRequest request)
    {
        string path = "/" + request.RawUrl.Split('?')[0].TrimStart('/').ToLowerInvariant();
        string content = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
        switch (path)
        {
            case "/token":
                return Token(content);
            case "/api/softversion/getauctionwinversion":
            case "/api/softversion/getauctionmacversion":
                return (200, (string)data["version"]);
            case "/api/organizer67/sendresultstoemail":
                return Email(content);
        }

        string authorization = request.Headers["Authorization"] ?? "";
        if (!tokens.TryGetValue(authorization.Replace("Bearer ", ""), out JsonObject user))
        {
            return (401, Message("Authorization has been denied for this request."));
        }
        switch (path)
        {
            case "/api/account/userinfo":
                return (200, new JsonObject { ["Email"] = (string)user["email"] }.ToJsonString());
            case "/api/organizer67/getorganizer67":
                return (200, user["organizers"].ToJsonString());
            case "/api/organizer67/putapplicantspresence":
                return Presence(user, JsonNode.Parse(content).AsObject());
            case "/api/organizer67/putresults":
                return Results(user, JsonNode.Parse(content).AsArray());
        }
        return (404, Message("No resource matches " + path));
    }

    private (int, string) Token(string content)
    {
        var form = HttpUtility.ParseQueryString(content);
        JsonObject user = data["users"].AsArray().Select(u => u.AsObject())
            .FirstOrDefault(u => (string)u["email"] == form["username"] && (string)u["password"] == form["password"]);
        if (form["grant_type"] != "password" || user == null)
        {
            return (400, new JsonObject { ["error"] = "invalid_grant", ["error_description"] = "The user name or password is incorrect." }.ToJsonString());
        }
        string token = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));
        tokens[token] = user;
        DateTime now = DateTime.UtcNow;
        return (200, new JsonObject
        {
            ["access_token"] = token,
            ["token_type"] = "bearer",
            ["expires_in"] = 14 * 24 * 3600 - 1,
            ["userName"] = (string)user["email"],
            [".issued"] = now.ToString("R"),
            [".expires"] = now.AddDays(14).ToString("R")
        }.ToJsonString());
    }

    private static JsonObject Lot(JsonObject user, string lotId)
    {
        return user["organizers"].AsArray().SelectMany(o => o["Lots"].AsArray()).Select(l => l.AsObject())
            .First(l => (int)l["LotId"] == int.Parse(lotId));
    }

    /// <summary>
    /// Sets attendance, admission and number of each listed applicant, matched by type and id.
    /// </summary>
    private static (int, string) Presence(JsonObject user, JsonObject body)
    {
        JsonObject lot = Lot(user, (string)body["BuildingId"]);
        foreach (JsonObject presence in body["Organizer67ApplicantPresenceDTO"].AsArray().Select(p => p.AsObject()))
        {
            int type = Array.FindIndex(idKeys, k => presence[k] != null);
            int id = int.Parse((string)presence[idKeys[type]]);
            JsonObject applicant = lot["Applicants"].AsArray().Select(a => a.AsObject()).First(a => (int)a["ApplicantType"] == type && (int)a["Id"] == id);
            applicant["Attended"] = bool.Parse((string)presence["Attended"]);
            applicant["Allowed"] = bool.Parse((string)presence["Allowed"]);
            applicant["ApplicantNumInLot"] = int.Parse((string)presence["ApplicantNumInLot"]);
        }
        return (200, "");
    }

    /// <summary>
    /// Replaces the lot's steps with the posted ones, numbered on from the highest step id.
    /// </summary>
    private static (int, string) Results(JsonObject user, JsonArray steps)
    {
        JsonObject lot = Lot(user, (string)steps[0]["BuildingId"]);
        int next = 1 + user["organizers"].AsArray().SelectMany(o => o["Lots"].AsArray()).SelectMany(l => l["AuctionSteps"].AsArray()).Select(s => (int)s["AuctionStepId"]).DefaultIfEmpty(0).Max();
        JsonArray saved = new JsonArray();
        foreach (JsonNode step in steps)
        {
            JsonObject s = new JsonObject { ["AuctionStepId"] = next++ };
            foreach (string key in idKeys)
            {
                s[key] = step[key] == null ? null : int.Parse((string)step[key]);
            }
            foreach (string key in new[] { "Price", "StartPrice", "StepPerc", "StepPrice" })
            {
                s[key] = decimal.Parse((string)step[key]);
            }
            s["StepNum"] = int.Parse((string)step["StepNum"]);
            s["Time"] = DateTime.Parse((string)step["Time"]).ToString("s", CultureInfo.InvariantCulture);
            saved.Add(s);
        }
        // The posted steps replace the lot's steps only in memory. The stub never writes data.json
        // back, so restarting it brings back the file's steps, whereas the real service keeps the
        // results it was sent.
        lot["AuctionSteps"] = saved;
        return (200, "");
    }

    private (int, string) Email(string content)
    {
        JsonNode body = JsonNode.Parse(content);
        string email = (string)body["Email"];
        if (email == null || !email.Contains('@'))
        {
            return (400, Message("The e-mail address is invalid."));
        }
        StringBuilder message = new StringBuilder("To: " + email + "\nSubject: Ход аукциона\n\n" + (string)body["BuildingDescription"] + "\n\n");
        foreach (JsonNode step in body["AnonimusAuctionStepDTO"].AsArray())
        {
            message.Append("Шаг " + step["StepNum"] + ", " + step["Time"] + ": шаг " + step["StepPerc"] + "% (" + step["StepPrice"] + " руб), цена "
                + step["Price"] + " руб, " + step["ApplicantName"] + "\n");
        }
        Directory.CreateDirectory(Outbox);
        File.WriteAllText(Path.Combine(Outbox, DateTime.Now.ToString("yyyyMMdd-HHmmss-") + Guid.NewGuid().ToString("N") + ".txt"), message.ToString());
        return (200, "");
    }
}

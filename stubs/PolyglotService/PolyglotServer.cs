// STAND-IN: replaces the maker's translation server, the WCF service IPolyglot2 that 001_AlveRo's
// and 007_AlveRoGui's TranslationSender call through Polyglot2Client (WSHttpBinding, security None).
// It is not the real service: a small HTTP server on 127.0.0.1 that reads the SOAP 1.2 /
// WS-Addressing message of the one operation, Command(json), and answers it the same way. It serves
// the two requests the sender makes: GetUsers at sign-in, checked against the users of the setting
// POLYGLOT_USERS ("email:password;..."; the client sends the e-mail and its SHA-1 of the password),
// and TranslationsRequest, whose translations it keeps in memory and acknowledges one by one,
// refusing an empty translation.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace PolyglotService;

public static class PolyglotServer
{
    private static readonly XNamespace Soap = "http://www.w3.org/2003/05/soap-envelope";
    private static readonly XNamespace Addressing = "http://www.w3.org/2005/08/addressing";
    private static readonly XNamespace Service = "http://tempuri.org/";

    /// <summary>E-mail to the password hash, computed as the client computes it.</summary>
    private static readonly Dictionary<string, string> Users = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>Database/Table/Column/key values to the translation received.</summary>
    private static readonly ConcurrentDictionary<string, string> Translations = new();

    public static async Task Main(string[] args)
    {
        int port = args.Length > 0 ? int.Parse(args[0]) : 5083;
        foreach (string user in (Environment.GetEnvironmentVariable("POLYGLOT_USERS") ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries))
            Users[user[..user.IndexOf(':')]] = Sha1(user[(user.IndexOf(':') + 1)..]);
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
        var app = builder.Build();
        app.MapPost("/Polyglot2.svc", Command);
        Console.WriteLine($"Translation service stand-in on http://127.0.0.1:{port}/Polyglot2.svc ({Users.Count} users); Ctrl+C stops it.");
        await app.RunAsync();
    }

    // TranslationSender.CalculateSHA1Hash: the bytes of the SHA-1 of the UTF-8 text, each in decimal.
    private static string Sha1(string password) => string.Concat(SHA1.HashData(Encoding.UTF8.GetBytes(password)).Select(b => b.ToString()));

    // Body <Command xmlns="http://tempuri.org/"><json>..</json></Command>; the reply relates to the request's MessageID.
    private static async Task Command(HttpContext ctx)
    {
        XDocument request = await XDocument.LoadAsync(ctx.Request.Body, LoadOptions.None, ctx.RequestAborted);
        string json = JsonSerializer.Serialize(Answer(JsonNode.Parse(request.Descendants(Service + "json").Single().Value)!));
        var reply = new XElement(Soap + "Envelope",
            new XAttribute(XNamespace.Xmlns + "s", Soap), new XAttribute(XNamespace.Xmlns + "a", Addressing),
            new XElement(Soap + "Header",
                new XElement(Addressing + "Action", new XAttribute(Soap + "mustUnderstand", "1"), "http://tempuri.org/IPolyglot2/CommandResponse"),
                new XElement(Addressing + "RelatesTo", request.Descendants(Addressing + "MessageID").Single().Value)),
            new XElement(Soap + "Body", new XElement(Service + "CommandResponse", new XElement(Service + "CommandResult", json))));
        ctx.Response.ContentType = "application/soap+xml; charset=utf-8";
        await ctx.Response.WriteAsync(reply.ToString(SaveOptions.DisableFormatting));
    }

    // The client reads the reply into GetUsersResponse / TranslationsResponse (System.Text.Json, names as they are).
    private static object Answer(JsonNode request)
    {
        string? msgId = (string?)request["MsgId"], email = (string?)request["UserEmail"];
        if (email is null || !Users.TryGetValue(email, out string? hash) || hash != (string?)request["AuthCode"])
            return Refusal(msgId, "Login", "Unknown user or wrong password: " + email);
        switch ((string?)request["RequestType"])
        {
            case "GetUsers":
                return new { MsgId = msgId, Success = true, Users = new[] { new { Email = email } } };
            case "TranslationsRequest":
                bool success = true;
                var responses = new List<object>();
                foreach (JsonNode? assist in request["AssistRequests"]!.AsArray())
                {
                    string key = string.Join("/", assist!["Database"], assist["Table"], assist["Column"], assist["Values"]!.ToJsonString());
                    string? translation = (string?)assist["Translation"];
                    if (string.IsNullOrEmpty(translation))
                    {
                        success = false;
                        responses.Add(new { Error = new { Type = "Refused", Detail = "Empty translation for " + key } });
                        continue;
                    }
                    Translations[key] = translation;
                    Console.WriteLine($"{email}: {key} = {translation}");
                    responses.Add(new { Error = (object?)null });
                }
                return new { MsgId = msgId, Success = success, Responses = responses };
            default:
                return Refusal(msgId, "Request", "Unknown request type: " + request["RequestType"]);
        }
    }

    private static object Refusal(string? msgId, string type, string detail)
        => new { MsgId = msgId, Success = false, Errors = new[] { new { Type = type, Detail = detail } } };
}

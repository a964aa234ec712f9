// Stands in for GitHub's sign-in (github.com/login/oauth) and its API (api.github.com), which can't be reached from
// here: an in-process HttpMessageHandler, so no request leaves the machine, holding one registered application and one
// visitor's account read from a JSON file.
using System.Buffers.Text;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Web;

namespace GitHub.StandIn;

/// <summary>
/// The consent screen consents at once for the registered application; the exchange checks the credentials, the
/// one-time code, the redirect address and the PKCE verifier; the API answers with the file's account for an issued key.
/// </summary>
public sealed class GitHubStandIn : HttpMessageHandler
{
    private readonly string _clientId;
    private readonly string _clientSecret;
    private readonly JsonNode _user;
    private readonly JsonNode _emails;
    private readonly ConcurrentDictionary<string, (string? RedirectUri, string? Challenge)> _codes = new();
    private readonly ConcurrentDictionary<string, bool> _keys = new();

    /// <param name="accountFile">
    /// <c>{"client_id", "client_secret", "user": {as GET /user answers}, "emails": [as GET /user/emails answers]}</c>
    /// </param>
    public GitHubStandIn(string accountFile)
    {
        JsonNode file = JsonNode.Parse(File.ReadAllText(accountFile))!;
        _clientId = file["client_id"]!.GetValue<string>();
        _clientSecret = file["client_secret"]!.GetValue<string>();
        _user = file["user"]!;
        _emails = file["emails"]!;
    }

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
    {
        Uri address = request.RequestUri!;
        HttpResponseMessage response = (request.Method.Method, address.GetLeftPart(UriPartial.Path)) switch
        {
            ("GET", "https://github.com/login/oauth/authorize") => Consent(HttpUtility.ParseQueryString(address.Query)),
            ("POST", "https://github.com/login/oauth/access_token") =>
                Exchange(HttpUtility.ParseQueryString(await request.Content!.ReadAsStringAsync(ct))),
            ("GET", "https://api.github.com/user") => Api(request, _user),
            ("GET", "https://api.github.com/user/emails") => Api(request, _emails),
            _ => new HttpResponseMessage(HttpStatusCode.NotFound),
        };
        response.RequestMessage = request;

        return response;
    }

    // The visitor consents at once: back to redirect_uri with a fresh one-time code and the same state.
    private HttpResponseMessage Consent(NameValueCollection query)
    {
        if (query["client_id"] != _clientId || query["code_challenge_method"] != "S256")
        {
            return new HttpResponseMessage(HttpStatusCode.NotFound);
        }

        string code = Fresh();
        _codes[code] = (query["redirect_uri"], query["code_challenge"]);
        HttpResponseMessage response = new(HttpStatusCode.Found);
        response.Headers.Location = new Uri(
            $"{query["redirect_uri"]}?code={code}&state={Uri.EscapeDataString(query["state"] ?? string.Empty)}");

        return response;
    }

    // Always 200, with the refusal named in the body as GitHub does.
    private HttpResponseMessage Exchange(NameValueCollection form)
    {
        if (form["client_id"] != _clientId || form["client_secret"] != _clientSecret)
        {
            return Json(new { error = "incorrect_client_credentials" });
        }

        if (!_codes.TryRemove(form["code"] ?? string.Empty, out (string? RedirectUri, string? Challenge) issued))
        {
            return Json(new { error = "bad_verification_code" });
        }

        if (form["redirect_uri"] != issued.RedirectUri)
        {
            return Json(new { error = "redirect_uri_mismatch" });
        }

        string challenge = Base64Url.EncodeToString(SHA256.HashData(Encoding.ASCII.GetBytes(form["code_verifier"] ?? string.Empty)));
        if (challenge != issued.Challenge)
        {
            return Json(new { error = "bad_verification_code" });
        }

        string key = Fresh();
        _keys[key] = true;

        return Json(new { access_token = key, token_type = "bearer", scope = "read:user,user:email" });
    }

    private HttpResponseMessage Api(HttpRequestMessage request, JsonNode answer) =>
        request.Headers.Authorization is { Scheme: "Bearer", Parameter: string key } && _keys.ContainsKey(key)
            ? Json(answer)
            : new HttpResponseMessage(HttpStatusCode.Unauthorized);

    private static HttpResponseMessage Json(object answer) =>
        new(HttpStatusCode.OK) { Content = new StringContent(JsonSerializer.Serialize(answer), Encoding.UTF8, "application/json") };

    private static string Fresh() => Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(20));
}

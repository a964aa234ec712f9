// The host's part of a sign-in, and no more: it creates the plugin as a host does, makes the handshake, plays the
// visitor's browser against the GitHub stand-in, and prints who the visitor is.
using System.Buffers.Text;
using System.Collections.Specialized;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using GitHub.StandIn;
using Hostpanel.Sdk.Plugins.Http;
using Hostpanel.Sdk.Plugins.SignIn;
using Microsoft.Extensions.Configuration;
using Renrelia.Hostpanel.Plugins.GitHubSignIn;
using Renrelia.Hostpanel.Plugins.GitHubSignIn.Domain.Exceptions;
using Renrelia.Hostpanel.Plugins.GitHubSignIn.Infrastructure.Configuration;

// Settings as --integration:github-signin:client_id=..., or from the environment.
IConfiguration configuration = new ConfigurationBuilder().AddEnvironmentVariables().AddCommandLine(args).Build();
string accountFile = configuration["account"] ?? Path.Combine(AppContext.BaseDirectory, "account.json");

using HttpClient http = new(new GitHubStandIn(accountFile));
GitHubSignInProvider provider = new(configuration, http, new PluginHttp());

if (!provider.IsConfigured())
{
    try
    {
        new GitHubSettingsReader(configuration).ReadClient();
    }
    catch (InvalidOperationException e)
    {
        Console.WriteLine($"Sign-in is not configured. {e.Message}");
    }

    return 1;
}

// The handshake as a host makes it: a random state, and a PKCE verifier whose S256 digest is the challenge.
string state = Base64Url.EncodeToString(RandomNumberGenerator.GetBytes(16));
string verifier = Base64Url.EncodeToString(RandomNumberGenerator.GetBytes(32));
string challenge = Base64Url.EncodeToString(SHA256.HashData(Encoding.ASCII.GetBytes(verifier)));
Uri redirectUri = new("https://panel.example.test/signin/github/callback");

Uri consent = provider.BuildChallenge(new SignInChallengeContext(redirectUri, state, challenge));
Console.WriteLine($"Consent address: {consent.AbsoluteUri}");

// As the visitor's browser: the consent screen sends it back to the panel with a code and the same state.
using HttpResponseMessage consented = await http.GetAsync(consent);
NameValueCollection back = HttpUtility.ParseQueryString(consented.Headers.Location?.Query ?? string.Empty);
if (back["code"] is not string code || back["state"] != state)
{
    Console.WriteLine($"GitHub sent the visitor back with no code or another state (HTTP {(int)consented.StatusCode}).");
    return 1;
}

try
{
    ExternalIdentity? identity = await provider.CompleteAsync(code, verifier, redirectUri, CancellationToken.None);
    Console.WriteLine(identity is null
        ? "GitHub gave no usable identity."
        : $"Identity: subject {identity.Subject}, e-mail {identity.Email ?? "none"}, verified {identity.IsVerified}, display name {identity.DisplayName ?? "none"}");

    return 0;
}
catch (GitHubApiException e)
{
    Console.WriteLine(e.Message);

    return 1;
}

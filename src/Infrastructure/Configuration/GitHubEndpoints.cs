namespace Renrelia.Hostpanel.Plugins.GitHubSignIn.Infrastructure.Configuration;

/// <summary>
/// The GitHub addresses this plugin speaks to: github.com for the consent screen and the token exchange, and
/// api.github.com for every request that reads the account afterwards.
/// </summary>
/// <remarks>
/// The API address is a base address that the request paths are resolved against, which is why it ends in a slash.
/// </remarks>
public sealed class GitHubEndpoints
{
    /// <summary>
    /// The API version requested on every call that reads from the API.
    /// </summary>
    public const string ApiVersion = "2022-11-28";

    /// <summary>
    /// The representation this plugin reads.
    /// </summary>
    public const string ApiMediaType = "application/vnd.github+json";

    /// <summary>
    /// Sent because the service asks for a name on the requests made to it; it is not the access key in any form.
    /// </summary>
    public const string UserAgent = "Renrelia-Hostpanel-GitHubSignIn";

    /// <summary>
    /// The most of an answer this plugin reads; anything past the bound fails the request.
    /// </summary>
    public const int MaxAnswerBytes = 64 * 1024;

    /// <summary>How long a request to either address may wait before the attempt fails.</summary>
    public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(20);

    /// <summary>The addresses GitHub's own documentation lists.</summary>
    public static GitHubEndpoints Default { get; } = new(
        authorize: new Uri("https://github.com/login/oauth/authorize"),
        token: new Uri("https://github.com/login/oauth/access_token"),
        api: new Uri("https://api.github.com/"));

    /// <param name="authorize">The address a visitor is sent to for the consent screen.</param>
    /// <param name="token">The address the exchange of a code for a key is made at.</param>
    /// <param name="api">The base address every request about the account is made at.</param>
    public GitHubEndpoints(Uri authorize, Uri token, Uri api)
    {
        // Every address, the defaults included, passes the same check, so no request from this
        // plugin is built on plain http.
        Authorize = RequireHttps(authorize, nameof(authorize));
        Token = RequireHttps(token, nameof(token));
        // Api keeps its trailing slash because relative paths replace the last segment. A base
        // ending in /api/v3 without the slash would resolve user to /api/user; with it, to
        // /api/v3/user.
        Api = RequireHttps(api, nameof(api));
    }

    /// <summary>The address a visitor is sent to for the consent screen.</summary>
    public Uri Authorize { get; }

    /// <summary>The address the exchange of a code for a key is made at.</summary>
    public Uri Token { get; }

    /// <summary>The base address requests about the account are made at.</summary>
    public Uri Api { get; }

    /// <summary>The answer about the signed-in account.</summary>
    public Uri User => new(Api, "user");

    /// <summary>The answer about the signed-in account's e-mail addresses.</summary>
    public Uri UserEmails => new(Api, "user/emails");

    private static Uri RequireHttps(Uri address, string name)
    {
        ArgumentNullException.ThrowIfNull(address, name);

        // IsAbsoluteUri is tested first because Scheme throws on a relative Uri. The exact
        // comparison holds because Uri reports its scheme in lower case.
        if (!address.IsAbsoluteUri || address.Scheme != Uri.UriSchemeHttps)
        {
            throw new ArgumentException("A GitHub endpoint must be an absolute https address.", name);
        }

        return address;
    }
}

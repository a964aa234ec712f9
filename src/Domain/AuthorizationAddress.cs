using System.Text;
using Hostpanel.Sdk.Plugins.SignIn;

namespace Renrelia.Hostpanel.Plugins.GitHubSignIn.Domain;

/// <summary>
/// The address a visitor is sent to for GitHub's consent screen. The redirect address, state and challenge are the
/// handshake's own; client_id and allow_signup are this plugin's settings, carried on unaltered.
/// </summary>
public static class AuthorizationAddress
{
    /// <summary>Only what this plugin reads afterwards: the visitor's profile and their e-mail addresses.</summary>
    public const string Scope = "read:user user:email";

    /// <summary>
    /// The configured address with exactly the seven request parameters below, in this order.
    /// </summary>
    /// <param name="authorizeEndpoint">
    /// The configured consent-screen address, as
    /// <see cref="Infrastructure.Configuration.GitHubEndpoints.Authorize"/> holds it.
    /// </param>
    /// <param name="clientId">Forwarded as <c>client_id</c>, escaped.</param>
    /// <param name="allowSignup">
    /// Forwarded as <c>allow_signup=true|false</c>, as the setting reads.
    /// </param>
    /// <param name="context">
    /// The handshake's redirect address, state and challenge; the challenge rides as <c>code_challenge</c> with
    /// <c>code_challenge_method=S256</c>, exactly as the handshake produced it.
    /// </param>
    public static Uri Build(Uri authorizeEndpoint, string clientId, bool allowSignup, SignInChallengeContext context)
    {
        ArgumentNullException.ThrowIfNull(authorizeEndpoint);
        ArgumentException.ThrowIfNullOrWhiteSpace(clientId);
        ArgumentNullException.ThrowIfNull(context);

        StringBuilder query = new();
        // The order is fixed, so the same settings and handshake always give the same address.
        Append(query, "client_id", clientId);

        // AbsoluteUri, not ToString(): it is the fully escaped form of the address.
        Append(query, "redirect_uri", context.RedirectUri.AbsoluteUri);
        // Escaped, the scope becomes read%3Auser%20user%3Aemail.
        Append(query, "scope", Scope);
        Append(query, "state", context.State);
        Append(query, "code_challenge", context.CodeChallenge);
        // This is always S256, and the verifier sent at the exchange must hash to the challenge
        // given here.
        Append(query, "code_challenge_method", "S256");
        // It is sent as false as well as true, so the setting alone decides whether sign-up is
        // offered.
        Append(query, "allow_signup", allowSignup ? "true" : "false");

        // Replacing any query the configured endpoint already had, never joining onto it.
        return new UriBuilder(authorizeEndpoint) { Query = query.ToString() }.Uri;
    }

    private static void Append(StringBuilder query, string name, string value)
    {
        // There is no separator before the first pair; UriBuilder adds the leading question mark.
        if (query.Length > 0)
        {
            query.Append('&');
        }

        // EscapeDataString, never UrlEncode: spaces in the scope escape as %20 rather than +, and a value can never
        // introduce a new parameter.
        query.Append(name).Append('=').Append(Uri.EscapeDataString(value));
    }
}

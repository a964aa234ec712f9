using Renrelia.Hostpanel.Plugins.GitHubSignIn.Domain;

namespace Renrelia.Hostpanel.Plugins.GitHubSignIn.Application.Interfaces;

/// <summary>
/// The three requests a sign-in makes to GitHub, so the sign-in reads as its steps and not as HTTP. Every failure is
/// a <see cref="Domain.Exceptions.GitHubApiException"/>.
/// </summary>
public interface IGitHubApi
{
    /// <summary>
    /// Exchanges the code the visitor came back with for an access key, proving with the PKCE verifier that this is
    /// the party that started the handshake.
    /// </summary>
    /// <param name="code">The one-time code from the redirect.</param>
    /// <param name="codeVerifier">The secret whose S256 digest rode on the consent address as the challenge.</param>
    /// <param name="redirectUri">The redirect address the consent screen was given.</param>
    /// <param name="ct">Cancels the exchange.</param>
    Task<GitHubAccessToken> ExchangeCodeAsync(string code, string codeVerifier, Uri redirectUri, CancellationToken ct);

    /// <summary>The account the key belongs to.</summary>
    /// <param name="token">The key from the exchange.</param>
    /// <param name="ct">Cancels the request.</param>
    Task<GitHubAccount> GetUserAsync(GitHubAccessToken token, CancellationToken ct);

    /// <summary>The account's e-mail addresses in the API's order, those with a blank address left out.</summary>
    /// <param name="token">The key from the exchange.</param>
    /// <param name="ct">Cancels the request.</param>
    Task<IReadOnlyList<GitHubEmail>> GetEmailsAsync(GitHubAccessToken token, CancellationToken ct);
}

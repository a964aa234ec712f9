using Hostpanel.Sdk.Plugins.Http;
using Hostpanel.Sdk.Plugins.SignIn;
using Microsoft.Extensions.Configuration;
using Renrelia.Hostpanel.Plugins.GitHubSignIn.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.GitHubSignIn.Domain;
using Renrelia.Hostpanel.Plugins.GitHubSignIn.Infrastructure;
using Renrelia.Hostpanel.Plugins.GitHubSignIn.Infrastructure.Configuration;

namespace Renrelia.Hostpanel.Plugins.GitHubSignIn;

/// <summary>
/// The class the host creates and calls: it joins the settings, the consent address and the completed sign-in. The
/// settings are read on every call, because the host may change them while it runs.
/// </summary>
public sealed class GitHubSignInProvider : ISignInProvider
{
    private readonly GitHubSettingsReader _settings;
    private readonly HttpClient _http;
    private readonly PluginHttp _pluginHttp;

    public GitHubSignInProvider(IConfiguration configuration, HttpClient http, PluginHttp pluginHttp)
    {
        _settings = new GitHubSettingsReader(configuration);
        _http = http;
        _pluginHttp = pluginHttp;
    }

    /// <inheritdoc />
    public bool IsConfigured() => _settings.IsConfigured();

    /// <inheritdoc />
    /// <exception cref="InvalidOperationException">The settings are incomplete.</exception>
    public Uri BuildChallenge(SignInChallengeContext context)
    {
        GitHubClientOptions options = _settings.ReadClient();

        return AuthorizationAddress.Build(GitHubEndpoints.Default.Authorize, options.ClientId, options.AllowSignup, context);
    }

    /// <inheritdoc />
    /// <exception cref="Domain.Exceptions.GitHubApiException">GitHub refused or gave no usable answer.</exception>
    public async Task<ExternalIdentity?> CompleteAsync(string code, string codeVerifier, Uri redirectUri, CancellationToken ct)
    {
        IGitHubApi api = new GitHubApiClient(_http, _pluginHttp, _settings.ReadClient(), GitHubEndpoints.Default);

        GitHubAccessToken token = await api.ExchangeCodeAsync(code, codeVerifier, redirectUri, ct);
        GitHubAccount account = await api.GetUserAsync(token, ct);
        IReadOnlyList<GitHubEmail> emails = await api.GetEmailsAsync(token, ct);

        return GitHubIdentity.From(account, emails);
    }
}

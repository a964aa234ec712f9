using System.Net.Http.Headers;
using System.Text.Json;
using Renrelia.Hostpanel.Plugins.GitHubSignIn.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.GitHubSignIn.Domain;
using Renrelia.Hostpanel.Plugins.GitHubSignIn.Domain.Enums;
using Renrelia.Hostpanel.Plugins.GitHubSignIn.Domain.Exceptions;
using Renrelia.Hostpanel.Plugins.GitHubSignIn.Infrastructure.Configuration;
using Renrelia.Hostpanel.Plugins.GitHubSignIn.Infrastructure.Dtos;
using Hostpanel.Sdk.Plugins.Http;

namespace Renrelia.Hostpanel.Plugins.GitHubSignIn.Infrastructure;

/// <summary>
/// The adapter that carries out the requests made to GitHub. Every one is sent and timed by the SDK's PluginHttp,
/// which checks that the answer came from the host that was asked; the answer is read only as far as 64 KB; and the
/// access key travels only in a header, never in the address of a request.
/// </summary>
internal sealed class GitHubApiClient : IGitHubApi
{
    /// <summary>
    /// Operation names appear in GitHubApiException messages, so they hold no key, code or
    /// identity.
    /// </summary>
    private const string ExchangeOperation = "exchange code";
    private const string UserOperation = "read user";
    private const string EmailsOperation = "read emails";
    private const string ApiVersionHeader = "X-GitHub-Api-Version";
    /// <summary>
    /// HttpHeaders matches names case-insensitively, so this lower-case spelling finds the header
    /// however GitHub writes it.
    /// </summary>
    private const string RateLimitRemainingHeader = "x-ratelimit-remaining";
    private const string BearerTokenType = "bearer";
    private readonly HttpClient _http;
    private readonly PluginHttp _pluginHttp;
    private readonly GitHubClientOptions _options;
    private readonly GitHubEndpoints _endpoints;

    public GitHubApiClient(
        HttpClient http,
        PluginHttp pluginHttp,
        GitHubClientOptions options,
        GitHubEndpoints endpoints)
    {
        _http = http;
        _pluginHttp = pluginHttp;
        _options = options;
        _endpoints = endpoints;
    }

    /// <inheritdoc />
    public async Task<GitHubAccessToken> ExchangeCodeAsync(
        string code,
        string codeVerifier,
        Uri redirectUri,
        CancellationToken ct)
    {
        // redirect_uri must be the address the consent screen was given, or GitHub refuses with
        // redirect_uri_mismatch. code_verifier is the secret whose S256 digest rode there as
        // code_challenge.
        List<KeyValuePair<string, string>> form =
        [
            new("client_id", _options.ClientId),
            new("client_secret", _options.ClientSecret),
            new("code", code),
            new("redirect_uri", redirectUri.AbsoluteUri),
            new("code_verifier", codeVerifier),
        ];

        Uri address = _endpoints.Token;
        using HttpRequestMessage request = new(HttpMethod.Post, address)
        {
            Content = new FormUrlEncodedContent(form),
        };
        // Asks for JSON, the only form Read decodes.
        request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        request.Headers.UserAgent.ParseAdd(GitHubEndpoints.UserAgent);

        GitHubTokenWire wire = Read<GitHubTokenWire>(await SendAsync(request, address, ExchangeOperation, ct), ExchangeOperation);

        // GitHub answers 200 even for an exchange that fails, and names the refusal in the body.
        if (!string.IsNullOrEmpty(wire.Error))
        {
            // Only incorrect credentials or a mismatched redirect address mark the application
            // itself. Every other error name counts as this visitor's attempt being refused.
            GitHubFailureKind kind = TokenErrors.IsClientConfiguration(wire.Error)
                ? GitHubFailureKind.MisconfiguredClient
                : GitHubFailureKind.Rejected;
            throw new GitHubApiException(ExchangeOperation, kind, 200);
        }

        // No key, or a kind of key this plugin could not use afterwards, is an answer it cannot read.
        if (string.IsNullOrWhiteSpace(wire.AccessToken) ||
            !string.Equals(wire.TokenType, BearerTokenType, StringComparison.OrdinalIgnoreCase))
        {
            throw new GitHubApiException(ExchangeOperation, GitHubFailureKind.Unreadable, 200);
        }

        return new GitHubAccessToken(wire.AccessToken);
    }

    /// <inheritdoc />
    public async Task<GitHubAccount> GetUserAsync(GitHubAccessToken token, CancellationToken ct)
    {
        Uri address = _endpoints.User;
        using HttpRequestMessage request = ApiRequest(address, token);

        GitHubUserWire user = Read<GitHubUserWire>(await SendAsync(request, address, UserOperation, ct), UserOperation);
        return new GitHubAccount(user.Id ?? 0, user.Name);
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<GitHubEmail>> GetEmailsAsync(GitHubAccessToken token, CancellationToken ct)
    {
        Uri address = _endpoints.UserEmails;
        using HttpRequestMessage request = ApiRequest(address, token);

        List<GitHubEmailWire> emails =
            Read<List<GitHubEmailWire>>(await SendAsync(request, address, EmailsOperation, ct), EmailsOperation);

        // Entries with a blank address are dropped, and an empty array gives an empty list rather
        // than a failure. The API's order is kept, which matters because VerifiedPrimary takes the
        // first entry that is both primary and verified.
        return emails
            .Where(static e => !string.IsNullOrWhiteSpace(e.Email))
            .Select(static e => new GitHubEmail(e.Email ?? string.Empty, e.Primary, e.Verified))
            .ToList();
    }

    /// <summary>
    /// A request to the API, with its version and representation fixed. The access key rides in a header,
    /// never in the address.
    /// </summary>
    private static HttpRequestMessage ApiRequest(Uri address, GitHubAccessToken token)
    {
        HttpRequestMessage request = new(HttpMethod.Get, address)
        {
            Headers =
            {
                Authorization = new AuthenticationHeaderValue("Bearer", token.Value),
                Accept = { new MediaTypeWithQualityHeaderValue(GitHubEndpoints.ApiMediaType) },
            },
        };
        request.Headers.UserAgent.ParseAdd(GitHubEndpoints.UserAgent);
        request.Headers.Add(ApiVersionHeader, GitHubEndpoints.ApiVersion);

        return request;
    }

    /// <summary>
    /// Decodes an answer. A body that is not JSON, or that decodes to nothing, is an unreadable answer.
    /// </summary>
    private static T Read<T>(byte[] answer, string operation) where T : class
    {
        // The bytes are decoded as UTF-8. A JSON null literal decodes to null and is refused just
        // like malformed JSON.
        try
        {
            return JsonSerializer.Deserialize<T>(answer) ??
                   throw new GitHubApiException(operation, GitHubFailureKind.Unreadable, 200);
        }
        catch (JsonException)
        {
            throw new GitHubApiException(operation, GitHubFailureKind.Unreadable, 200);
        }
    }

    /// <summary>
    /// What a refused request means: a 401 is unauthorized, a 403 or 404 that is not a spent quota is forbidden,
    /// and anything else counts as GitHub being unavailable.
    /// </summary>
    private static GitHubFailureKind KindOf(HttpResponseMessage response)
    {
        // The when guard covers both 403 and 404. With x-ratelimit-remaining at 0, either one
        // falls through to Unavailable, because the quota, not the visitor, is what stopped it.
        return response.StatusCode switch
        {
            System.Net.HttpStatusCode.Unauthorized => GitHubFailureKind.Unauthorized,
            System.Net.HttpStatusCode.Forbidden or System.Net.HttpStatusCode.NotFound when
                !IsRateLimited(response) => GitHubFailureKind.Forbidden,
            _ => GitHubFailureKind.Unavailable,
        };
    }

    /// <summary>True when GitHub reports the rate-limit quota as spent.</summary>
    private static bool IsRateLimited(HttpResponseMessage response) =>
        response.Headers.TryGetValues(RateLimitRemainingHeader, out IEnumerable<string>? values) &&
        values.Any(static value => value.Trim() == "0");

    /// <summary>
    /// Sends a request, checks that the answer came from the host that was asked, names a refused answer by its status,
    /// and reads a successful one up to the bound. A failure of the transport itself is reported as unavailability.
    /// </summary>
    private async Task<byte[]> SendAsync(HttpRequestMessage request, Uri address, string operation, CancellationToken ct)
    {
        try
        {
            using HttpResponseMessage response =
                await _pluginHttp.SendAsync(_http, request, GitHubEndpoints.Timeout, ct);

            PluginHttp.EnsureFinalHost(response, address);

            if (!response.IsSuccessStatusCode)
            {
                // This is thrown inside the try but is not a PluginHttpException, so it leaves
                // with its status intact instead of becoming Unavailable.
                throw new GitHubApiException(operation, KindOf(response), (int)response.StatusCode);
            }

            // The body is read before the using disposes the response. An answer over 65,536 bytes
            // fails rather than being cut short.
            return await _pluginHttp.ReadBoundedAsync(
                response, GitHubEndpoints.MaxAnswerBytes, GitHubEndpoints.Timeout, ct);
        }
        catch (PluginHttpException)
        {
            // No status is given, because there was no answer to take one from.
            throw new GitHubApiException(operation, GitHubFailureKind.Unavailable);
        }
    }
}

using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.GitHubSignIn.Infrastructure.Dtos;

/// <summary>
/// The token exchange's answer, exactly as GitHub writes it. The exchange answers 200 even when it fails — it carries
/// the failure in these same fields — so the client reads "error" first and only then looks for a key. Only the fields
/// this plugin reads are declared.
/// </summary>
internal sealed class GitHubTokenWire
{
    /// <summary>
    /// Names must match exactly as written here. Undeclared fields in the answer are ignored.
    /// </summary>
    [JsonPropertyName("access_token")]
    public string? AccessToken { get; set; }

    /// <summary>
    /// The kind of key; the client refuses any other than "bearer".
    /// </summary>
    [JsonPropertyName("token_type")]
    public string? TokenType { get; set; }

    /// <summary>
    /// The name of the refusal, when the exchange failed.
    /// </summary>
    [JsonPropertyName("error")]
    public string? Error { get; set; }
}

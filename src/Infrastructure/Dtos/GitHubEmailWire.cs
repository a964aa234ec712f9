using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.GitHubSignIn.Infrastructure.Dtos;

// One entry of the answer at GET /user/emails exactly as the API writes it: the e-mail address and its two flags.
internal sealed class GitHubEmailWire
{
    /// <summary>
    /// A JSON null or a missing email stays null, and GetEmailsAsync drops such entries.
    /// </summary>
    [JsonPropertyName("email")]
    public string? Email { get; set; }

    /// <summary>
    /// An absent flag stays false, so an entry counts as primary or verified only when the API says
    /// so.
    /// </summary>
    [JsonPropertyName("primary")]
    public bool Primary { get; set; }

    [JsonPropertyName("verified")]
    public bool Verified { get; set; }
}

using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.GitHubSignIn.Infrastructure.Dtos;

// The fields of the answer at GET /user that this plugin reads. The id is nullable so that an answer naming none
// becomes an account with id 0, which the identity check refuses.
internal sealed class GitHubUserWire
{
    /// <summary>
    /// A number that is fractional or beyond 64 bits raises JsonException, which Read reports as
    /// unreadable.
    /// </summary>
    [JsonPropertyName("id")]
    public long? Id { get; set; }

    [JsonPropertyName("name")]
    public string? Name { get; set; }
}

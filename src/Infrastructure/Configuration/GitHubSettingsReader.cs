using Microsoft.Extensions.Configuration;

namespace Renrelia.Hostpanel.Plugins.GitHubSignIn.Infrastructure.Configuration;

/// <summary>
/// Reads and validates the integration:github-signin settings.
/// </summary>
public sealed class GitHubSettingsReader
{
    private const string PluginId = "github-signin";
    private readonly IConfiguration _configuration;

    public GitHubSettingsReader(IConfiguration configuration)
    {
        ArgumentNullException.ThrowIfNull(configuration);

        _configuration = configuration;
    }

    /// <summary>False while the section is still absent or incomplete.</summary>
    // This checks only the shape of the settings, not that GitHub issued the values: a wrong client id passes here
    // and fails as a GitHubApiException on the first exchange instead.
    public bool IsConfigured()
    {
        // Only InvalidOperationException is caught, which is what Invalid builds. A malformed
        // allow_signup therefore also counts as not configured.
        try
        {
            ReadClient();

            return true;
        }
        catch (InvalidOperationException)
        {
            return false;
        }
    }

    /// <summary>The exchange's settings, read from <c>integration:github-signin</c>.</summary>
    /// <exception cref="InvalidOperationException">
    /// The section is incomplete or a setting holds something it cannot.
    /// </exception>
    public GitHubClientOptions ReadClient()
    {
        string? clientId = Read(GitHubConfigKeys.ClientId);
        // Read has already trimmed, so this refuses only whitespace inside the id.
        if (clientId is null || clientId.Any(char.IsWhiteSpace))
        {
            throw Invalid("The client id is missing or holds a space.");
        }

        string? clientSecret = Read(GitHubConfigKeys.ClientSecret);
        // Inner spaces in the secret are kept; only an absent or blank value is refused.
        if (clientSecret is null)
        {
            throw Invalid("The client secret is missing.");
        }

        // An unset allow_signup means true.
        return new GitHubClientOptions(clientId, clientSecret, ReadSwitch(GitHubConfigKeys.AllowSignup, defaultValue: true));
    }

    private static InvalidOperationException Invalid(string message) =>
        new($"GitHub sign-in: {message}");

    private bool ReadSwitch(string key, bool defaultValue)
    {
        string? textual = Read(key);
        if (textual is null)
        {
            return defaultValue;
        }

        // .NET's own booleans: "true" or "false", in any casing.
        return bool.TryParse(textual, out bool parsed) ? parsed : throw Invalid($"The setting {key} is not true or false.");
    }

    // A setting's value, trimmed, or nothing when it is absent or blank.
    private string? Read(string key)
    {
        // The indexer gives null for an absent key, which Read treats the same as a blank one.
        string? textual = _configuration[$"integration:{PluginId}:{key}"];

        return string.IsNullOrWhiteSpace(textual) ? null : textual.Trim();
    }
}

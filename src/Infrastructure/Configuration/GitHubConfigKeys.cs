namespace Renrelia.Hostpanel.Plugins.GitHubSignIn.Infrastructure.Configuration;

/// <summary>
/// The names this plugin's settings take in the configuration, read by <see cref="GitHubSettingsReader"/>.
/// </summary>
public static class GitHubConfigKeys
{
    /// <summary>
    /// Each name is read under integration:github-signin:, so the client id lives at
    /// integration:github-signin:client_id.
    /// </summary>
    public const string ClientId = "client_id";
    public const string ClientSecret = "client_secret";
    public const string AllowSignup = "allow_signup";

    /// <summary>The three names.</summary>
    public static IReadOnlyList<string> All { get; } = [ClientId, ClientSecret, AllowSignup];
}

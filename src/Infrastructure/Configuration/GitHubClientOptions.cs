namespace Renrelia.Hostpanel.Plugins.GitHubSignIn.Infrastructure.Configuration;

/// <summary>
/// The settings the GitHub application is used with: its identifier, its secret and whether sign-up is offered.
/// </summary>
public sealed class GitHubClientOptions
{
    /// <summary>
    /// Values are stored as given. GitHubSettingsReader is what trims them and refuses a missing
    /// secret or an id holding a space.
    /// </summary>
    public GitHubClientOptions(string clientId, string clientSecret, bool allowSignup)
    {
        ClientId = clientId;
        ClientSecret = clientSecret;
        AllowSignup = allowSignup;
    }

    /// <summary>The application's identifier.</summary>
    public string ClientId { get; }

    /// <summary>
    /// The application's secret: it rides in the body of the one request that needs it, and in no failure message.
    /// </summary>
    public string ClientSecret { get; }

    /// <summary>
    /// Whether the consent screen offers sign-up. The reader treats an unset value as true.
    /// </summary>
    public bool AllowSignup { get; }
}

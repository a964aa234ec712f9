namespace Renrelia.Hostpanel.Plugins.GitHubSignIn.Domain;

/// <summary>
/// The two answers GitHub gives a token exchange that are refusals about this application rather than about one
/// person's sign-in attempt: seeing either means the application is registered with different credentials or a
/// different redirect address.
/// </summary>
public static class TokenErrors
{
    /// <summary>
    /// The is pattern compares ordinally and case-sensitively, so only these exact lower-case
    /// spellings mark a configuration refusal.
    /// </summary>
    public const string IncorrectClientCredentials = "incorrect_client_credentials";
    public const string RedirectUriMismatch = "redirect_uri_mismatch";

    /// <summary>True when a refused exchange names a refusal about the application itself rather than about one visitor's attempt.</summary>
    public static bool IsClientConfiguration(string error) =>
        error is IncorrectClientCredentials or RedirectUriMismatch;
}

// Stands in for the host's plugin SDK, which no registry serves.
namespace Hostpanel.Sdk.Plugins.SignIn;

/// <summary>
/// The contract through which the host calls a sign-in plugin: whether it can be offered, where the visitor is sent,
/// and who the visitor is once they come back with a code.
/// </summary>
public interface ISignInProvider
{
    /// <summary>False while the plugin's settings would not let a sign-in succeed.</summary>
    bool IsConfigured();

    /// <summary>The address the visitor's browser is sent to for the provider's consent screen.</summary>
    Uri BuildChallenge(SignInChallengeContext context);

    /// <summary>The visitor's identity for the code they came back with, or nothing when the provider gave none usable.</summary>
    Task<ExternalIdentity?> CompleteAsync(string code, string codeVerifier, Uri redirectUri, CancellationToken ct);
}

// Stands in for the host's plugin SDK, which no registry serves.
namespace Hostpanel.Sdk.Plugins.SignIn;

/// <summary>
/// The handshake the host makes before a visitor is sent to a sign-in provider: where the visitor comes back to, the
/// state that must come back with them, and the PKCE challenge of the verifier the host keeps.
/// </summary>
public sealed record SignInChallengeContext(Uri RedirectUri, string State, string CodeChallenge);

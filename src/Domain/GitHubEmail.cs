using Hostpanel.Sdk.Plugins.Diagnostics;
namespace Renrelia.Hostpanel.Plugins.GitHubSignIn.Domain;

/// <summary>
/// One of the visitor's e-mail addresses with its primary and verified flags. The address is masked when the record
/// is printed.
/// </summary>
public sealed partial record GitHubEmail([property: SecretMember] string Address, bool Primary, bool Verified);

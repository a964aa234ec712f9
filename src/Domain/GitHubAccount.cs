using Hostpanel.Sdk.Plugins.Diagnostics;
namespace Renrelia.Hostpanel.Plugins.GitHubSignIn.Domain;

/// <summary>
/// The part of the visitor's GitHub account this plugin reads: the permanent numeric identifier, which the
/// association is made on, and the display name, which is only ever displayed and is masked when the record is printed.
/// </summary>
public sealed partial record GitHubAccount(long Id, [property: SecretMember] string? Name);

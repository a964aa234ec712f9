namespace Renrelia.Hostpanel.Plugins.GitHubSignIn.Domain;

/// <summary>
/// The access key produced by exchanging the code. The value is a secret for as long as it is held:
/// <see cref="ToString"/> never shows it, and it rides only in an <c>Authorization: Bearer</c> header.
/// </summary>
public sealed class GitHubAccessToken
{
    public GitHubAccessToken(string value)
    {
        // Enforced here as well as by the client, so no holder of this type ever has a blank key.
        ArgumentException.ThrowIfNullOrWhiteSpace(value);

        Value = value;
    }

    /// <summary>
    /// The key itself.
    /// </summary>
    public string Value { get; }

    /// <summary>
    /// Masked so the key never reaches a log through formatting or interpolation.
    /// </summary>
    public override string ToString() => "***";
}

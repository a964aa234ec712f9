namespace Renrelia.Hostpanel.Plugins.GitHubSignIn.Domain.Enums;

/// <summary>
/// What a failed request to GitHub means, so the host can tell a fault of the settings from one of the visitor's
/// attempt or of GitHub itself.
/// </summary>
public enum GitHubFailureKind
{
    /// <summary>The API answered 401: it did not accept the access key.</summary>
    Unauthorized,

    /// <summary>The API answered 403 or 404 with quota left: the key may not read what was asked.</summary>
    Forbidden,

    /// <summary>
    /// GitHub gave no usable answer in time: the transport failed, the quota was spent, the answer was too large or
    /// came from another host, or it was any other refused status.
    /// </summary>
    Unavailable,

    /// <summary>The exchange refused this visitor's attempt, such as a code that is unknown or already used.</summary>
    Rejected,

    /// <summary>The exchange refused the application itself: its credentials or its redirect address are wrong.</summary>
    MisconfiguredClient,

    /// <summary>The answer was not JSON, was null, or carried no key of the bearer kind.</summary>
    Unreadable,
}

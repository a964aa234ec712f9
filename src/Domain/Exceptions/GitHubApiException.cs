using System.Globalization;
using Renrelia.Hostpanel.Plugins.GitHubSignIn.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.GitHubSignIn.Domain.Exceptions;

/// <summary>
/// A request to GitHub that cannot be acted on: one it refused, one that could not be carried out, or one whose answer
/// carried nothing this plugin could use. The <see cref="Message"/> never holds the access key or an identity.
/// </summary>
/// <param name="operation">Which request was being carried out.</param>
/// <param name="kind">What the refusal means.</param>
/// <param name="httpStatus">
/// The HTTP status code of the answer, or <c>null</c> when the request could not be carried out at all.
/// </param>
public sealed class GitHubApiException(string operation, GitHubFailureKind kind, int? httpStatus = null)
    : Exception(Describe(operation, kind, httpStatus))
{
    /// <summary>The exchange or request that could not be completed.</summary>
    public string Operation { get; } = operation;

    /// <summary>What the refusal means.</summary>
    public GitHubFailureKind Kind { get; } = kind;

    /// <summary>The HTTP status code of the answer, or <c>null</c> when there was none.</summary>
    public int? HttpStatus { get; } = httpStatus;

    /// <summary>
    /// For example: "GitHub read user failed: Unauthorized (HTTP status 401)." With no status, it
    /// ends "(HTTP status none)."
    /// </summary>
    private static string Describe(string operation, GitHubFailureKind kind, int? httpStatus) =>
        $"GitHub {operation} failed: {kind} (HTTP status {httpStatus?.ToString(CultureInfo.InvariantCulture) ?? "none"}).";
}

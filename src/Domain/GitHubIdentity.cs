using System.Globalization;
using Hostpanel.Sdk.Plugins.SignIn;

namespace Renrelia.Hostpanel.Plugins.GitHubSignIn.Domain;

/// <summary>
/// The single place a GitHub account becomes an <see cref="ExternalIdentity"/>: the numeric user id as subject, the
/// verified primary e-mail if there is one, and the display name.
/// </summary>
public static class GitHubIdentity
{
    /// <summary>
    /// The identity for the account this plugin just read, or nothing when its identifier is not a positive number.
    /// </summary>
    /// <param name="emails">The account's e-mail addresses; may be empty.</param>
    public static ExternalIdentity? From(GitHubAccount account, IReadOnlyList<GitHubEmail> emails)
    {
        ArgumentNullException.ThrowIfNull(account);

        // An identifier of 0 or less is never a real account, so nothing is built on it.
        if (account.Id <= 0)
        {
            // Null rather than a throw. An id of 0 is also what a missing id in the answer
            // becomes.
            return null;
        }

        // Null when the list is null or empty, or when the first primary and verified address is
        // malformed. The identity then carries no e-mail, and IsVerified is false.
        string? verified = VerifiedPrimary(emails);

        return new ExternalIdentity(
            // The permanent numeric identifier, exactly as the API wrote it.
            account.Id.ToString(CultureInfo.InvariantCulture),

            // Only the verified primary address is used.
            verified,
            IsVerified: verified is not null,
            DisplayName(account.Name),
            ProfileHandle: null);
    }

    /// <summary>
    /// The first address marked both primary and verified, trimmed; nothing when there is none, or when it is empty,
    /// longer than 254 characters or holds no '@'. No other verified address is taken in its place.
    /// </summary>
    public static string? VerifiedPrimary(IReadOnlyList<GitHubEmail> emails)
    {
        if (emails is null)
        {
            return null;
        }

        foreach (GitHubEmail email in emails)
        {
            if (email.Primary && email.Verified)
            {
                string address = email.Address.Trim();
                // The 254-character limit is counted after trimming.
                if (address.Length == 0 || address.Length > 254 || !address.Contains('@', StringComparison.Ordinal))
                {
                    return null;
                }

                return address;
            }
        }

        return null;
    }

    private static string? DisplayName(string? name)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            return null;
        }

        string trimmed = name.Trim();

        // For example, a 130-character name keeps its first 100 characters, counted after the
        // surrounding spaces are trimmed.
        return trimmed.Length <= 100 ? trimmed : trimmed[..100];
    }
}

/*
 * Checks that printing the two domain records shows every member by name but prints the account
 * name and the email address as asterisks.
 */
using Renrelia.Hostpanel.Plugins.GitHubSignIn.Domain;

namespace Renrelia.Hostpanel.Plugins.GitHubSignIn.Tests;

public sealed class GitHubRecordPrintingTests
{
    [Fact]
    public void Printing_MasksTheSecretMembersOnly()
    {
        Assert.Equal("GitHubAccount { Id = 42, Name = *** }", new GitHubAccount(42, "Mona").ToString());
        Assert.Equal(
            "GitHubEmail { Address = ***, Primary = True, Verified = False }",
            new GitHubEmail("mona@example.com", true, false).ToString());
    }
}

/*
 * Tests the sign-in provider built as the host builds it: configuration checks, the consent
 * address, and completing a sign-in against a handler that answers each request by its path.
 * Settings builds an in-memory configuration section and Provider joins it to an HttpClient over
 * AnswerHandler, whose Sent list keeps each request and its body in order. GitHub gives a 200
 * answer for the token exchange, the account and the address list, and a test can replace any of
 * the three bodies. Complete always uses the same code, verifier and redirect. Fails expects a
 * GitHubApiException and checks its message.
 */
using System.Net;
using Hostpanel.Sdk.Plugins.Http;
using Hostpanel.Sdk.Plugins.SignIn;
using Microsoft.Extensions.Configuration;
using Renrelia.Hostpanel.Plugins.GitHubSignIn.Domain.Enums;
using Renrelia.Hostpanel.Plugins.GitHubSignIn.Domain.Exceptions;

namespace Renrelia.Hostpanel.Plugins.GitHubSignIn.Tests;

/// <summary>Each job through the provider as the host creates it, with GitHub's answers given per request.</summary>
public sealed class GitHubSignInProviderTests
{
    private const string ClientId = "Iv1.test";
    private const string ClientSecret = "client-secret-value";
    private const string Code = "one-time-code";
    private const string Verifier = "pkce-verifier-value";
    private const string Key = "gho_issued-key";
    /// <summary>
    /// The double-dollar raw string keeps the JSON braces literal while Key is interpolated, so the
    /// exchange returns exactly the key that later requests must carry.
    /// </summary>
    private const string GoodToken = $$"""{"access_token":"{{Key}}","token_type":"bearer","scope":"read:user,user:email"}""";
    /// <summary>
    /// The padded name lets the identity test show trimming: "  Mona Lisa " must come back as "Mona
    /// Lisa".
    /// </summary>
    private const string GoodUser = """{"login":"mona","id":583231,"name":"  Mona Lisa "}""";
    private const string GoodEmails =
        """[{"email":"other@example.com","primary":false,"verified":true},{"email":" mona@example.com ","primary":true,"verified":true}]""";

    private static readonly Uri Redirect = new("https://panel.example.test/signin/github");

    [Fact]
    public void IsConfigured_OnlyForACompleteWellFormedSection()
    {
        Assert.True(Provider(Settings()).IsConfigured());
        // A blank secret, a client id containing a space, and an allow_signup value that is not a
        // boolean each leave the section unconfigured.
        Assert.False(Provider(Settings(clientSecret: " ")).IsConfigured());
        Assert.False(Provider(Settings(clientId: "Iv1 test")).IsConfigured());
        Assert.False(Provider(Settings(allowSignup: "yes")).IsConfigured());
    }

    [Fact]
    public void BuildChallenge_GivesTheConsentAddressForTheSettingsAndHandshake()
    {
        SignInChallengeContext context = new(Redirect, "state 1", "challenge-value");

        // "False" with a capital is accepted and is written into the address as
        // allow_signup=false.
        Uri address = Provider(Settings(allowSignup: "False")).BuildChallenge(context);

        // The space in the state becomes %201, and the space and colons in the scope become %20
        // and %3A.
        Assert.Equal(
            "https://github.com/login/oauth/authorize?client_id=Iv1.test" +
            "&redirect_uri=https%3A%2F%2Fpanel.example.test%2Fsignin%2Fgithub&scope=read%3Auser%20user%3Aemail" +
            "&state=state%201&code_challenge=challenge-value&code_challenge_method=S256&allow_signup=false",
            address.AbsoluteUri);
        // Without a secret the provider throws instead of building an address.
        Assert.Throws<InvalidOperationException>(() => Provider(Settings(clientSecret: null)).BuildChallenge(context));
    }

    [Fact]
    public async Task CompleteAsync_MakesTheIdentityWithTheExchangedKey()
    {
        AnswerHandler github = new(GitHub());

        ExternalIdentity? identity = await Complete(github);

        // The numeric id 583231 becomes the string "583231", and the email and display name arrive
        // trimmed.
        Assert.Equal(new ExternalIdentity("583231", "mona@example.com", true, "Mona Lisa", null), identity);
        // The exchange is a form body in this exact order, with the redirect URI percent-encoded
        // and the PKCE verifier last.
        Assert.Equal(
            $"client_id={ClientId}&client_secret={ClientSecret}&code={Code}" +
            $"&redirect_uri=https%3A%2F%2Fpanel.example.test%2Fsignin%2Fgithub&code_verifier={Verifier}",
            github.Sent[0].Body);
        Assert.Equal(["/login/oauth/access_token", "/user", "/user/emails"], github.Sent.Select(s => s.Request.RequestUri!.AbsolutePath));
        // The first request is skipped because the bearer key and the API headers apply only to
        // the account and address calls.
        foreach ((HttpRequestMessage request, _) in github.Sent.Skip(1))
        {
            Assert.Equal($"Bearer {Key}", request.Headers.Authorization!.ToString());
            Assert.Equal("application/vnd.github+json", request.Headers.Accept.ToString());
            Assert.Equal("Renrelia-Hostpanel-GitHubSignIn", request.Headers.UserAgent.ToString());
            Assert.Equal(["2022-11-28"], request.Headers.GetValues("X-GitHub-Api-Version"));
        }
    }

    [Theory]
    [InlineData("""{"error":"incorrect_client_credentials"}""", GitHubFailureKind.MisconfiguredClient)]
    [InlineData("""{"error":"redirect_uri_mismatch"}""", GitHubFailureKind.MisconfiguredClient)]
    [InlineData("""{"error":"bad_verification_code"}""", GitHubFailureKind.Rejected)]
    [InlineData("""{"token_type":"bearer"}""", GitHubFailureKind.Unreadable)]
    [InlineData("""{"access_token":"gho_issued-key","token_type":"mac"}""", GitHubFailureKind.Unreadable)]
    public async Task CompleteAsync_NamesARefusedExchange(string answer, GitHubFailureKind kind)
    {
        GitHubApiException failure = await Fails(GitHub(token: answer));

        // Every refused exchange here came back as HTTP 200 with an error or an incomplete body,
        // so 200 is the status expected each time.
        Assert.Equal((kind, 200), (failure.Kind, failure.HttpStatus));
    }

    [Theory]
    [InlineData(HttpStatusCode.Unauthorized, null, GitHubFailureKind.Unauthorized)]
    [InlineData(HttpStatusCode.Forbidden, "12", GitHubFailureKind.Forbidden)]
    [InlineData(HttpStatusCode.NotFound, null, GitHubFailureKind.Forbidden)]
    [InlineData(HttpStatusCode.Forbidden, "0", GitHubFailureKind.Unavailable)]
    [InlineData(HttpStatusCode.InternalServerError, null, GitHubFailureKind.Unavailable)]
    public async Task CompleteAsync_NamesARefusedApiRequest(HttpStatusCode status, string? remaining, GitHubFailureKind kind)
    {
        GitHubApiException failure = await Fails(request =>
        {
            HttpResponseMessage answer = GitHub()(request);
            // Only the account request is changed, so the failure is known to come from the second
            // call.
            if (request.RequestUri!.AbsolutePath == "/user")
            {
                answer.StatusCode = status;
                if (remaining is not null)
                {
                    answer.Headers.Add("X-RateLimit-Remaining", remaining);
                }
            }

            return answer;
        });

        Assert.Equal((kind, (int)status), (failure.Kind, failure.HttpStatus));
    }

    [Theory]
    [InlineData("<html>not JSON</html>")]
    [InlineData("null")]
    public async Task CompleteAsync_RefusesAnAnswerItCannotRead(string user)
    {
        // Text that is not JSON and the JSON literal null both count as Unreadable.
        Assert.Equal(GitHubFailureKind.Unreadable, (await Fails(GitHub(user: user))).Kind);
    }

    [Fact]
    public async Task CompleteAsync_CountsAnAnswerThatCannotBeTakenAsUnavailable()
    {
        GitHubApiException[] failures =
        [
            await Fails(GitHub(emails: new string(' ', 64 * 1024) + "[]")),
            await Fails(_ => throw new HttpRequestException("connection refused")),
            await Fails(request => request.RequestUri!.AbsolutePath == "/user"
                ? new HttpResponseMessage { RequestMessage = new(HttpMethod.Get, "https://api.github.com.example.test/user") }
                : GitHub()(request)),
        ];

        Assert.All(failures, failure => Assert.Equal((GitHubFailureKind.Unavailable, null), (failure.Kind, failure.HttpStatus)));
    }

    [Fact]
    public async Task CompleteAsync_FollowsTheIdentityRules()
    {
        // An account with no id gives no identity, and nothing is thrown.
        Assert.Null(await Complete(new AnswerHandler(GitHub(user: """{"name":"No Id"}"""))));

        // The primary address is unverified, so no email is given even though another verified
        // address exists.
        ExternalIdentity? unverified = await Complete(new AnswerHandler(GitHub(emails:
            """[{"email":"a@example.com","primary":true,"verified":false},{"email":"b@example.com","primary":false,"verified":true}]""")));
        Assert.Equal((null, false), (unverified!.Email, unverified.IsVerified));

        // A primary address with no at sign is dropped the same way.
        ExternalIdentity? malformed = await Complete(new AnswerHandler(GitHub(emails:
            """[{"email":"no-at-sign","primary":true,"verified":true},{"email":"b@example.com","primary":false,"verified":true}]""")));
        Assert.Equal((null, false), (malformed!.Email, malformed.IsVerified));

        string name = new('n', 130);
        // 130 characters padded with spaces are trimmed and then cut to the first 100.
        ExternalIdentity? named = await Complete(new AnswerHandler(GitHub(user: $$"""{"id":7,"name":" {{name}} "}""")));
        Assert.Equal(name[..100], named!.DisplayName);
    }

    /// <summary>
    /// A null value leaves that key unset, which is how the tests remove a setting.
    /// </summary>
    private static IConfiguration Settings(string? clientId = ClientId, string? clientSecret = ClientSecret, string? allowSignup = null) =>
        new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["integration:github-signin:client_id"] = clientId,
            ["integration:github-signin:client_secret"] = clientSecret,
            ["integration:github-signin:allow_signup"] = allowSignup,
        }).Build();

    private static GitHubSignInProvider Provider(IConfiguration settings, AnswerHandler? github = null) =>
        new(settings, new HttpClient(github ?? new AnswerHandler(GitHub())), new PluginHttp());

    // The exchange, the account and its addresses, each answering 200 with the given body.
    private static Func<HttpRequestMessage, HttpResponseMessage> GitHub(
        string token = GoodToken,
        string user = GoodUser,
        string emails = GoodEmails) =>
        request => new HttpResponseMessage(HttpStatusCode.OK)
        {
            Content = new StringContent(request.RequestUri!.AbsolutePath switch
            {
                "/login/oauth/access_token" => token,
                "/user" => user,
                _ => emails,
            }),
        };

    private static Task<ExternalIdentity?> Complete(AnswerHandler github) =>
        Provider(Settings(), github).CompleteAsync(Code, Verifier, Redirect, CancellationToken.None);

    // The failure, checked to hold neither the key, the secret nor the code.
    private static async Task<GitHubApiException> Fails(Func<HttpRequestMessage, HttpResponseMessage> answer)
    {
        // Each message is checked so that none of the issued key, the client secret or the
        // one-time code appears in it.
        GitHubApiException failure = await Assert.ThrowsAsync<GitHubApiException>(() => Complete(new AnswerHandler(answer)));
        Assert.DoesNotContain(Key, failure.Message);
        Assert.DoesNotContain(ClientSecret, failure.Message);
        Assert.DoesNotContain(Code, failure.Message);

        return failure;
    }
}

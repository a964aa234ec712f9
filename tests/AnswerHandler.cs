namespace Renrelia.Hostpanel.Plugins.GitHubSignIn.Tests;

/// <summary>
/// Answers each request through the test's own function and keeps what was sent, the body read before the client
/// disposes it.
/// </summary>
internal sealed class AnswerHandler(Func<HttpRequestMessage, HttpResponseMessage> answer) : HttpMessageHandler
{
    public List<(HttpRequestMessage Request, string Body)> Sent { get; } = [];

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
    {
        Sent.Add((request, request.Content is null ? string.Empty : await request.Content.ReadAsStringAsync(ct)));
        HttpResponseMessage response = answer(request);
        response.RequestMessage ??= request;

        return response;
    }
}

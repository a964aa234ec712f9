// Stands in for the host's plugin SDK, which no registry serves.
namespace Hostpanel.Sdk.Plugins.Http;

/// <summary>
/// How a plugin sends its requests through the host: each one timed, its answer's origin checkable, and its body read
/// only up to a bound. Every failure of the transport becomes a <see cref="PluginHttpException"/>.
/// </summary>
public sealed class PluginHttp
{
    /// <summary>
    /// Sends the request and returns once the answer's headers are in. A cancellation through the caller's own token
    /// stays an <see cref="OperationCanceledException"/>.
    /// </summary>
    public async Task<HttpResponseMessage> SendAsync(
        HttpClient http,
        HttpRequestMessage request,
        TimeSpan timeout,
        CancellationToken ct)
    {
        using CancellationTokenSource timer = CancellationTokenSource.CreateLinkedTokenSource(ct);
        timer.CancelAfter(timeout);
        try
        {
            return await http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, timer.Token);
        }
        catch (HttpRequestException e)
        {
            throw new PluginHttpException("The request could not be sent.", e);
        }
        catch (OperationCanceledException e) when (!ct.IsCancellationRequested)
        {
            throw new PluginHttpException("The request timed out.", e);
        }
    }

    /// <summary>
    /// Refuses an answer unless the request it belongs to, after any redirect, went to the scheme and host of
    /// <paramref name="address"/>.
    /// </summary>
    public static void EnsureFinalHost(HttpResponseMessage response, Uri address)
    {
        Uri? final = response.RequestMessage?.RequestUri;
        if (final is null || !final.IsAbsoluteUri || final.Scheme != address.Scheme ||
            !string.Equals(final.Host, address.Host, StringComparison.OrdinalIgnoreCase))
        {
            throw new PluginHttpException("The answer came from another host than the one asked.");
        }
    }

    /// <summary>The answer's body, refused when it holds more than <paramref name="maxBytes"/> or takes too long.</summary>
    public async Task<byte[]> ReadBoundedAsync(
        HttpResponseMessage response,
        int maxBytes,
        TimeSpan timeout,
        CancellationToken ct)
    {
        using CancellationTokenSource timer = CancellationTokenSource.CreateLinkedTokenSource(ct);
        timer.CancelAfter(timeout);
        try
        {
            await using Stream body = await response.Content.ReadAsStreamAsync(timer.Token);
            using MemoryStream kept = new();
            byte[] chunk = new byte[8192];
            int read;
            while ((read = await body.ReadAsync(chunk, timer.Token)) > 0)
            {
                if (kept.Length + read > maxBytes)
                {
                    throw new PluginHttpException($"The answer holds more than {maxBytes} bytes.");
                }

                kept.Write(chunk, 0, read);
            }

            return kept.ToArray();
        }
        catch (OperationCanceledException e) when (!ct.IsCancellationRequested)
        {
            throw new PluginHttpException("Reading the answer timed out.", e);
        }
    }
}

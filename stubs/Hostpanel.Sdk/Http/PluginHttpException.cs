// Stands in for the host's plugin SDK, which no registry serves.
namespace Hostpanel.Sdk.Plugins.Http;

/// <summary>
/// A request that brought no answer a plugin may read: it could not be sent, it took too long, its answer was too
/// large, or the answer came from another host than the one asked.
/// </summary>
public sealed class PluginHttpException(string message, Exception? innerException = null)
    : Exception(message, innerException);

// Stands in for the host's plugin SDK, which no registry serves.
namespace Hostpanel.Sdk.Plugins.SignIn;

/// <summary>
/// Who a sign-in provider says the visitor is: the provider's permanent identifier for them, and what the host may
/// show or offer to match on.
/// </summary>
public sealed record ExternalIdentity(
    string Subject,
    string? Email,
    bool IsVerified,
    string? DisplayName,
    string? ProfileHandle);

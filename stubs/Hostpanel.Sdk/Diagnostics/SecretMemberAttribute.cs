// Stands in for the host's plugin SDK, which no registry serves.
namespace Hostpanel.Sdk.Plugins.Diagnostics;

/// <summary>
/// Marks a property whose value must not reach a log: a partial record prints <c>***</c> in its place.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class SecretMemberAttribute : Attribute;

namespace VelbeTec.Platform.Auth.Abstractions.Providers;

/// <summary>
/// Describes a single credential field on an identity provider. Subtypes
/// carry their type-specific metadata (regex, secret flag, read-only template).
/// </summary>
public abstract record ProviderField(string Key, string Label, bool Required)
{
    /// <summary>
    /// Free-text credential field. Regex is required here, so every text field carries its own
    /// validation pattern for the settings form.
    /// </summary>
    public sealed record Text(string Key, string Label, bool Required,
                              string Regex, string? Placeholder = null)
        : ProviderField(Key, Label, Required);

    /// <summary>
    /// Same shape as Text, but a distinct subtype so consumers can tell secret values apart by type
    /// alone.
    /// </summary>
    public sealed record Secret(string Key, string Label, bool Required,
                                string Regex, string? Placeholder = null)
        : ProviderField(Key, Label, Required);

    /// <summary>
    /// Read-only output field — `Template` contains {placeholders} that the API resolves
    /// against sibling field values before serializing the descriptor. Used for things like
    /// the OAuth callback URI shown on each provider card.
    /// </summary>
    public sealed record ReadOnly(string Key, string Label, string Template)
        : ProviderField(Key, Label, Required: false);

    /// <summary>
    /// Multi-line PEM block. <paramref name="IsSecret"/> picks private-vs-public (routes
    /// through the existing secret store when true). <paramref name="Kind"/> tells
    /// GeneratePemKeyPairUseCase which key type to emit when the dev clicks Generate.
    /// </summary>
    public sealed record Pem(string Key, string Label, bool Required,
                             string? Placeholder = null,
                             bool IsSecret = false,
                             PemKeyKind Kind = PemKeyKind.Public)
        : ProviderField(Key, Label, Required);
}

/// <summary>
/// Only consulted for generation; whether a Pem value is stored as a secret is decided by IsSecret,
/// not by Kind.
/// </summary>
public enum PemKeyKind
{
    /// <summary>
    /// Public is the default Kind for a Pem field.
    /// </summary>
    Public,
    Private
}

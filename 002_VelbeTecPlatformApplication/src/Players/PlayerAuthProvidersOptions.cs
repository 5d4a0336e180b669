/*
 * Defaults apply to any key the configuration omits; nested classes group test-connection limits
 * and the secret-store provider choice.
 */
namespace VelbeTec.Platform.Application.Players;

/// <summary>
/// Options bound from the "PlayerAuthProviders" configuration section.
/// </summary>
public sealed class PlayerAuthProvidersOptions
{
    /// <summary>
    /// Shared constant so binding code and this class name the same section.
    /// </summary>
    public const string Section = "PlayerAuthProviders";

    public string AuthHost { get; init; } = "platform.dev.example";

    /// <summary>
    /// The default holds {authHost} and {templatePath} placeholders, kept as literal text in this
    /// class.
    /// </summary>
    public string RedirectUriTemplate { get; init; } = "https://{authHost}{templatePath}";

    public string StateSigningKey { get; init; } = "";

    /// <summary>
    /// Ten minutes unless configured.
    /// </summary>
    public TimeSpan StateTokenTtl { get; init; } = TimeSpan.FromMinutes(10);

    public TestConnectionOptions TestConnection { get; init; } = new();

    public SecretStoreOptions SecretStore { get; init; } = new();
}

public sealed class TestConnectionOptions
{
    public int TimeoutSeconds    { get; init; } = 5;
    public int RateLimitPerMinute { get; init; } = 10;
}

public sealed class SecretStoreOptions
{
    public string Provider { get; init; } = "InMemory";
}

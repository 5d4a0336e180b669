namespace VelbeTec.Platform.Auth.Abstractions.Testing;

public interface IProviderTester
{
    /// <summary>
    /// Expected to match one of the ProviderId values so a tester can be selected by provider.
    /// </summary>
    string Provider { get; }

    /// <summary>Issue a cheap reachability/validity probe for the provider configuration.
    /// MUST NOT issue a real login or persist anything.</summary>
    Task<TestConnectionResult> TestAsync(IReadOnlyDictionary<string, object> fields, CancellationToken ct);
}

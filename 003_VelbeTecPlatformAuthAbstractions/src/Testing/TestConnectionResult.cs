namespace VelbeTec.Platform.Auth.Abstractions.Testing;

/// <summary>What <see cref="IProviderTester.TestAsync"/> found: whether the probe passed.</summary>
public sealed record TestConnectionResult;

namespace VelbeTec.Platform.Auth.Abstractions.Testing;

/// <summary>One probe step of a provider test: its id, status ("ok" or "failed"), message and error code.</summary>
public sealed record TestConnectionCheck(string Id, string Status, string Message, string? ErrorCode);

/// <summary>What <see cref="IProviderTester.TestAsync"/> found: overall result and the checks behind it.</summary>
public sealed record TestConnectionResult(bool Ok, IReadOnlyList<TestConnectionCheck> Checks);

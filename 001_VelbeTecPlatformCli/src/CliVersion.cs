using System.Reflection;

namespace VelbeTec.Platform.Cli;

/// <summary>
/// This build's version, read from the assembly's informational version (<c>1.0.0+&lt;commit&gt;</c> when the
/// build knew its source revision).
/// </summary>
public static class CliVersion
{
    private static readonly string Informational =
        typeof(CliVersion).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion
        ?? typeof(CliVersion).Assembly.GetName().Version?.ToString()
        ?? "0.0.0";

    /// <summary>The version without the commit, e.g. <c>1.0.0</c>.</summary>
    public static string Current { get; } = Informational.Split('+')[0];

    /// <summary>The source commit the build was made from, or null when the build did not record one.</summary>
    public static string? Commit { get; } =
        Informational.Contains('+') && Informational.Split('+', 2)[1] is { Length: > 0 } commit ? commit : null;

    /// <summary>What <c>--version</c> and <c>status</c> print: the version, and the short commit when known.</summary>
    public static string Display { get; } = Commit is null ? Current : $"{Current} ({Commit[..Math.Min(7, Commit.Length)]})";
}

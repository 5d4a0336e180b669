namespace VelbeTec.Platform.Cli.Configuration;

/// <summary>Where the effective API target came from, for operator-visible diagnostics.</summary>
public enum ApiUrlSource
{
    Argument,
    Environment,
    Session,
    Baked,
}

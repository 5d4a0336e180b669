namespace VelbeTec.Platform.Cli.Publish;

/// <summary>The intent an operator continues when they press Enter on a detected project.</summary>
public enum PublishActionKind
{
    /// <summary>
    /// Deploy and Update are the two intents Enter can continue.
    /// </summary>
    Deploy,
    Update,
}

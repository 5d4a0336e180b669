namespace VelbeTec.Platform.Cli.Codegen;

/// <summary>
/// The closed set of wire value types a CLI input command field may map to.
/// </summary>
public enum WireFieldKind
{
    Integer,
    Number,
    Boolean,
    String,
    Json,
    Record,
}

using System.Collections.Generic;

namespace VelbeTec.Platform.Cli.Scaffolding;

/// <summary>
/// Everything a scaffold template needs to know, resolved up front so the templates stay pure
/// functions of these values.
/// </summary>
public sealed record ScaffoldRequest(
    string Name,
    string Slug,
    string Kind,
    string Language,
    string TargetDirectory,
    string RootNamespace,
    string AssemblyName,
    IReadOnlyList<string>? ProjectReferences = null);

namespace VelbeTec.Platform.Domain.Catalog;

using VelbeTec.Platform.Domain.Common;

/// <summary>Vault catalog entry: maps an opaque secret ref to the sealed value's (project, env, name) scope.</summary>
public class VaultEntry : Entity, IProjectScoped
{
    public string SecretRef { get; set; } = string.Empty;
    public string ProjectId { get; set; } = string.Empty;
    public string Env { get; set; } = "prod";
    public string Name { get; set; } = string.Empty;
}

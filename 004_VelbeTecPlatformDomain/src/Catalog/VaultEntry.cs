namespace VelbeTec.Platform.Domain.Catalog;

using VelbeTec.Platform.Domain.Common;

/// <summary>Vault catalog entry: maps an opaque secret ref to the sealed value's (project, env, name) scope.</summary>
public class VaultEntry : Entity
{
}

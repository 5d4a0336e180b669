using System.ComponentModel;

namespace VelbeTec.Platform.Application.Schemas;

/// <summary>
/// One subject's authority on an entity — <c>read</c> and <c>write</c> only (Write =
/// any mutation; no separate create/update/delete rights).
/// </summary>
public sealed record AclSubjectFlagsDto(
	bool Read,
	bool Write);

/// <summary>
/// An entity's cross-domain authority: one flag set per subject plane. When no flags are
/// given, <see cref="EntityAclFlags.Normalize(EntityAclDto)"/> synthesizes the C# defaults
/// (client fully closed, server/backend fully open).
/// </summary>
public sealed record EntityAclDto(
	AclSubjectFlagsDto? Client = null,
	AclSubjectFlagsDto? Server = null,
	AclSubjectFlagsDto? Backend = null);

/// <summary>Authoring input for one subject plane — every flag optional.</summary>
public sealed record AclSubjectFlagsInputDto
{
	/// <summary>
	/// The defaults stated in this text must match the ?? fallbacks in EntityAclFlags.Normalize.
	/// Changing one without the other makes the described default wrong.
	/// </summary>
	[Description(
		"Read authority for this subject. Omit for the subject's default " +
		"(client: false; server/backend: true).")]
	public bool? Read { get; init; }

	/// <summary>
	/// As with Read, this text restates Normalize's fallback for Write, so keep both in step.
	/// </summary>
	[Description(
		"Write authority for this subject — Write = any mutation (create, update AND " +
		"delete; no separate rights). Omit for the subject's default " +
		"(client: false; server/backend: true).")]
	public bool? Write { get; init; }
}

/// <summary>
/// Authoring input for an entity's authority over the three subject planes. Effective
/// flags are an overlay atop the C# defaults: omitted planes and omitted fields inherit
/// them (client fully closed; server and backend fully open).
/// </summary>
public sealed record EntityAclInputDto
{
	/// <summary>
	/// A partly filled plane keeps the default for the field left out. Client = { Read = true }
	/// gives read true, write false.
	/// </summary>
	[Description(
		"Flags for the client subject (the pk_* plane — anonymous or player). Omitted = " +
		"fully closed (read: false, write: false).")]
	public AclSubjectFlagsInputDto? Client { get; init; }

	/// <summary>
	/// Read and Write are nullable so an explicit false can be told apart from an omitted field.
	/// For example, Server = { Read = false } normalizes to read false, write true.
	/// </summary>
	[Description(
		"Flags for the server subject (sk_* server keys). Omitted = fully open " +
		"(read: true, write: true).")]
	public AclSubjectFlagsInputDto? Server { get; init; }

	/// <summary>
	/// Backend shares the server's open defaults in Normalize, so leaving this plane out entirely
	/// grants full read and write.
	/// </summary>
	[Description(
		"Flags for the backend subject (the project's cloud functions, via their " +
		"callback identity). Omitted = fully open (read: true, write: true).")]
	public AclSubjectFlagsInputDto? Backend { get; init; }
}

/// <summary>
/// Overlay helpers turning optional per-plane authoring input into effective
/// <see cref="EntityAclDto"/> flags. Pure functions — no I/O, no Domain types.
/// </summary>
public static class EntityAclFlags
{
    /// <summary>
    /// Overlay optional input atop the C# defaults: client fully closed (read / write
    /// both <c>false</c>); server and backend fully open (read / write both <c>true</c>).
    /// Omitted planes and omitted per-plane fields inherit those defaults.
    /// </summary>
    public static EntityAclDto Normalize(EntityAclInputDto? input) => new(
        Client: new AclSubjectFlagsDto(
            Read: input?.Client?.Read ?? false,
            Write: input?.Client?.Write ?? false),
        Server: new AclSubjectFlagsDto(
            Read: input?.Server?.Read ?? true,
            Write: input?.Server?.Write ?? true),
        Backend: new AclSubjectFlagsDto(
            Read: input?.Backend?.Read ?? true,
            Write: input?.Backend?.Write ?? true));

    /// <summary>
    /// Same as <see cref="Normalize(EntityAclInputDto?)"/> for already-shaped flags:
    /// missing planes are filled with the C# defaults (client fully closed; server and
    /// backend fully open).
    /// </summary>
    public static EntityAclDto Normalize(EntityAclDto acl) => new(
        Client: new AclSubjectFlagsDto(
            Read: acl?.Client?.Read ?? false,
            Write: acl?.Client?.Write ?? false),
        Server: new AclSubjectFlagsDto(
            Read: acl?.Server?.Read ?? true,
            Write: acl?.Server?.Write ?? true),
        Backend: new AclSubjectFlagsDto(
            Read: acl?.Backend?.Read ?? true,
            Write: acl?.Backend?.Write ?? true));
}

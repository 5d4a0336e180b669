/*
 * Holds the error codes as public string constants, one per failure kind. Generic outcomes come
 * first, then codes for accounts, schemas, players, queries, deletes, environments, functions,
 * rooms, machine pools and matchmaking. Each value is the lowercase snake_case spelling of its
 * constant's name, with one exception noted below. No two constants share a value.
 */
namespace VelbeTec.Platform.Application.Common;

/// <summary>
/// The standard-error taxonomy, unabridged — the shape every non-2xx in this
/// codebase carries.
/// </summary>
public static class ProblemCodes
{
    /// <summary>
    /// These twelve codes carry no domain in their names; every code after them names a particular
    /// rule or resource. They are const fields, so C# copies each value into any other assembly
    /// that reads it at compile time. A changed value reaches such an assembly only once that
    /// assembly is rebuilt.
    /// </summary>
    public const string BadRequest = "bad_request";
    public const string Unauthenticated = "unauthenticated";
    public const string Forbidden = "forbidden";
    public const string ForbiddenForCredential = "forbidden_for_credential";
    public const string NotFound = "not_found";
    public const string Conflict = "conflict";
    public const string PreconditionFailed = "precondition_failed";
    public const string ValidationFailed = "validation_failed";
    public const string RateLimited = "rate_limited";
    public const string InternalError = "internal_error";
    public const string Unavailable = "unavailable";
    public const string NotImplemented = "not_implemented";
    public const string SchemaMismatch = "schema_mismatch";
    /// <summary>
    /// Account, org-membership and slug codes. SecretInUse and LastProviderUnlinkForbidden concern
    /// secrets and linked providers. The Owner codes and TransferAlreadyPending concern ownership.
    /// The two slug codes in this run and SlugGenerationExhausted concern slugs.
    /// </summary>
    public const string SecretInUse = "secret_in_use";
    public const string LastProviderUnlinkForbidden = "last_provider_unlink_forbidden";
    public const string SlugGenerationExhausted = "slug_generation_exhausted";
    public const string ConfirmationMismatch = "confirmation_mismatch";
    /// <summary>
    /// Two separate range codes, one for a redirect window and one for a limit, rather than a
    /// shared out-of-range code.
    /// </summary>
    public const string RedirectWindowOutOfRange = "redirect_window_out_of_range";
    public const string LimitOutOfRange = "limit_out_of_range";
    public const string OwnerRequired = "owner_required";
    public const string InsufficientRole = "insufficient_role";
    public const string MemberAlreadyExists = "member_already_exists";
    public const string OwnerCannotBeRemoved = "owner_cannot_be_removed";
    public const string OwnerMustTransferBeforeDelete = "owner_must_transfer_before_delete";
    public const string TransferAlreadyPending = "transfer_already_pending";
    public const string OrgMembershipRevoked = "org_membership_revoked";
    public const string SlugRenameRateLimited = "slug_rename_rate_limited";
    public const string SlugNoLongerResolves = "slug_no_longer_resolves";
    /// <summary>
    /// UploadExpired and UploadInvalid are distinct, so an expired upload is reported apart from a
    /// malformed one.
    /// </summary>
    public const string UploadExpired = "upload_expired";
    public const string UploadInvalid = "upload_invalid";
    /// <summary>
    /// This is the one exception to the name-to-value spelling rule: the constant's name ends in
    /// Code, but its value is cloud_run_rejected, without that suffix.
    /// </summary>
    public const string CloudRunRejectedCode = "cloud_run_rejected";
    /// <summary>
    /// Field and schema definition codes run from here to CodeSchemaReadOnly. They include
    /// reserved, missing, unknown, ambiguous and mistyped fields, cardinality and link-target
    /// rules, and schemas still in use or needing migration.
    /// </summary>
    public const string InvalidStateTransition = "invalid_state_transition";
    public const string ReservedField = "reserved_field";
    public const string MissingRequiredField = "missing_required_field";
    public const string UnknownField = "unknown_field";
    public const string AmbiguousFieldName = "ambiguous_field_name";
    public const string InvalidFieldType = "invalid_field_type";
    public const string CardinalityRequired = "cardinality_required";
    public const string CardinalityNotAllowed = "cardinality_not_allowed";
    public const string LinkTargetRequired = "link_target_required";
    public const string InUse = "in_use";
    public const string RequiresMigration = "requires_migration";
    public const string EntityNotEmpty = "entity_not_empty";
    /// <summary>
    /// Three parallel read-only codes, one each for example, system and code schemas, so callers
    /// can tell which kind of schema refused the write.
    /// </summary>
    public const string ExampleReadOnly = "example_read_only";
    public const string SystemSchemaReadOnly = "system_schema_read_only";
    public const string CodeSchemaReadOnly = "code_schema_read_only";
    /// <summary>
    /// Device and player codes run from here to MergeProviderConflict. Banned and suspended players
    /// have separate codes, as do banned devices and devices already bound. Several codes cover
    /// on-player-delete settings, singleton rules and provider linking.
    /// </summary>
    public const string DeviceBanned = "device_banned";
    public const string DeviceAlreadyBound = "device_already_bound";
    public const string PlayerBanned = "player_banned";
    public const string PlayerSuspended = "player_suspended";
    public const string OnPlayerDeleteRequired = "on_player_delete_required";
    public const string ReservedFieldOnPlayerMerge = "reserved_field_on_player_merge";
    public const string OnPlayerDeleteInvalid = "on_player_delete_invalid";
    public const string SingletonPlayerOwned = "singleton_player_owned";
    public const string SingletonFieldNeedsDefault = "singleton_field_needs_default";
    public const string PlayerOwnedRecordsRestricted = "player_owned_records_restricted";
    public const string AnonymousRetentionNotConfigured = "anonymous_retention_not_configured";
    public const string ProviderAlreadyLinked = "provider_already_linked";
    public const string ProviderNotLinked = "provider_not_linked";
    public const string MergeProviderConflict = "merge_provider_conflict";
    /// <summary>
    /// Record-size and query codes: per-field-type limits on operators and sorting, a scan limit, a
    /// timeout, filters that cannot be pushed down, and the two uniqueness checks that follow.
    /// </summary>
    public const string RecordTooLarge = "record_too_large";
    public const string OpNotAllowedForFieldType = "op_not_allowed_for_field_type";
    public const string SortNotAllowedForFieldType = "sort_not_allowed_for_field_type";
    public const string QueryScanLimitExceeded = "query_scan_limit_exceeded";
    public const string QueryTimeout = "query_timeout";
    public const string FilterNotPushable = "filter_not_pushable";
    public const string FieldNotUnique = "field_not_unique";
    public const string NaturalKeyNotUnique = "natural_key_not_unique";
    /// <summary>
    /// Delete codes. DeleteAborted and DeleteOutcomeUnknown are separate codes, which keeps a
    /// delete that stopped apart from one whose result was not determined.
    /// </summary>
    public const string DeleteFilterRequired = "delete_filter_required";
    public const string DeleteScopeTooLarge = "delete_scope_too_large";
    public const string DeleteAborted = "delete_aborted";
    public const string DeleteOutcomeUnknown = "delete_outcome_unknown";
    /// <summary>
    /// Every code in this run of seven shares the authority_ prefix in its value, covering
    /// availability, capacity, write and revision conflicts, unsupported operations, scope and
    /// unconfirmed persistence.
    /// </summary>
    public const string AuthorityUnavailable = "authority_unavailable";
    public const string AuthorityCapacity = "authority_capacity";
    public const string AuthorityWriteConflict = "authority_write_conflict";
    public const string AuthorityRevisionConflict = "authority_revision_conflict";
    public const string AuthorityUnsupportedOperation = "authority_unsupported_operation";
    public const string AuthorityScopeViolation = "authority_scope_violation";
    public const string AuthorityPersistenceUnconfirmed = "authority_persistence_unconfirmed";
    /// <summary>
    /// Environment codes are split into two runs, this one and the one starting at
    /// PreconditionRequired, with manifest, bundle, room-name, SKU and x-env codes between them.
    /// </summary>
    public const string EnvSourceNotReady = "env_source_not_ready";
    public const string EnvCopyUnsupportedTopology = "env_copy_unsupported_topology";
    public const string EnvNotLinked = "env_not_linked";
    public const string InvalidManifest = "invalid_manifest";
    public const string BundleTooLarge = "bundle_too_large";
    public const string InvalidRoomName = "invalid_room_name";
    public const string InvalidSkuFormat = "invalid_sku_format";
    public const string XEnvInvalid = "x_env_invalid";
    /// <summary>
    /// Distinct from PreconditionFailed near the top, so a missing precondition is reported apart
    /// from one that did not hold.
    /// </summary>
    public const string PreconditionRequired = "precondition_required";
    public const string EnvCopyInFlight = "env_copy_in_flight";
    public const string EnvCopySourceInFlight = "env_copy_source_in_flight";
    public const string EnvMaintenanceInProgress = "env_maintenance_in_progress";
    public const string EnvLastRemaining = "env_last_remaining";
    public const string NotDeactivated = "not_deactivated";
    public const string PurgeInProgress = "purge_in_progress";
    public const string PurgeHeld = "purge_held";
    /// <summary>
    /// Branch-binding and function codes: bound branches, execute permission, missing versions,
    /// non-callable targets, call loops, oversized responses, unreachable and undeployed functions.
    /// </summary>
    public const string BranchAlreadyBound = "branch_already_bound";
    public const string FunctionExecuteForbidden = "function_execute_forbidden";
    public const string FunctionVersionNotFound = "function_version_not_found";
    public const string FunctionNotCallable = "function_not_callable";
    public const string FunctionCallLoop = "function_call_loop";
    public const string FunctionResponseTooLarge = "function_response_too_large";
    public const string FunctionUnreachable = "function_unreachable";
    public const string FunctionNotDeployed = "function_not_deployed";
    /// <summary>
    /// Table and player access codes, then the two codes for an acting player who is absent or not
    /// admitted.
    /// </summary>
    public const string TableReadForbidden = "table_read_forbidden";
    public const string TableWriteForbidden = "table_write_forbidden";
    public const string PlayerReadForbidden = "player_read_forbidden";
    public const string ActingPlayerRequired = "acting_player_required";
    public const string ActingPlayerNotAdmitted = "acting_player_not_admitted";
    /// <summary>
    /// Room quota, host, configuration and launch-eligibility codes, followed by orchestrator
    /// configuration and room-ownership codes.
    /// </summary>
    public const string RoomQuotaExceeded = "room_quota_exceeded";
    public const string RoomHostUnavailable = "room_host_unavailable";
    public const string RoomHostCapacityExhausted = "room_host_capacity_exhausted";
    public const string RoomConfigurationInUse = "room_configuration_in_use";
    public const string LaunchCallerNotEligible = "launch_caller_not_eligible";
    public const string OrchestratorNotConfigured = "orchestrator_not_configured";
    public const string RoomOwnedByOtherInstance = "room_owned_by_other_instance";
    public const string InstanceIdMismatch = "instance_id_mismatch";
    public const string ReservationConsumeRetired = "reservation_consume_retired";
    public const string RosterArrayRetired = "roster_array_retired";
    /// <summary>
    /// Pool, cluster, image and machine codes. Each pool mismatch code for region, provider and
    /// machine type sits beside a matching cluster not-declared code, and PopNotOffered pairs with
    /// ClusterPopNotDeclared.
    /// </summary>
    public const string PoolRegionMismatch = "pool_region_mismatch";
    public const string PopNotOffered = "pop_not_offered";
    public const string ClusterPopNotDeclared = "cluster_pop_not_declared";
    public const string ClusterRegionNotDeclared = "cluster_region_not_declared";
    public const string PoolProviderMismatch = "pool_provider_mismatch";
    public const string PoolMachineTypeMismatch = "pool_machine_type_mismatch";
    public const string ClusterProviderNotDeclared = "cluster_provider_not_declared";
    public const string ClusterMachineTypeNotDeclared = "cluster_machine_type_not_declared";
    public const string ClusterPoolsNotDeclared = "cluster_pools_not_declared";
    public const string PoolInUse = "pool_in_use";
    public const string MachineProviderNotConfigured = "machine_provider_not_configured";
    public const string ImageVersionNotFound = "image_version_not_found";
    public const string ImageArchitectureMismatch = "image_architecture_mismatch";
    public const string ImageVersionInUse = "image_version_in_use";
    public const string ImageRegistryNotConfigured = "image_registry_not_configured";
    public const string PoolTlsNotReady = "pool_tls_not_ready";
    public const string MachineStillTagged = "machine_still_tagged";
    public const string MachineAlreadyClaimed = "machine_already_claimed";
    public const string MachineRetirementManual = "machine_retirement_manual";
    /// <summary>
    /// Orchestrator reachability, capacity and credential codes, with RegionUnavailable between
    /// them.
    /// </summary>
    public const string OrchestratorUnreachable = "orchestrator_unreachable";
    public const string OrchestratorCapacity = "orchestrator_capacity";
    public const string RegionUnavailable = "region_unavailable";
    public const string OrchestratorCredentialRejected = "orchestrator_credential_rejected";
    /// <summary>
    /// Matchmaker and room-session codes. Room lookup, capacity and reachability codes sit beside a
    /// reservation trio (expired, consumed, invalid), a room mismatch, and admission and invite
    /// refusals.
    /// </summary>
    public const string MatchmakerNotFound = "matchmaker_not_found";
    public const string MatchmakerAmbiguous = "matchmaker_ambiguous";
    public const string RoomClosed = "room_closed";
    public const string RoomNotFound = "room_not_found";
    public const string ParticipantNotFound = "participant_not_found";
    public const string RemovedFromRoom = "removed_from_room";
    public const string RoomFull = "room_full";
    public const string RoomTypeNotFound = "room_type_not_found";
    public const string ReservationExpired = "reservation_expired";
    public const string ReservationConsumed = "reservation_consumed";
    public const string ReservationInvalid = "reservation_invalid";
    public const string RoomMismatch = "room_mismatch";
    public const string RoomRefused = "room_refused";
    public const string RoomUnreachable = "room_unreachable";
    public const string MatchmakerInviteRequired = "matchmaker_invite_required";
    public const string AdmissionRefused = "admission_refused";
    public const string ConnectHostNotPublic = "connect_host_not_public";
    public const string AttributesTooLarge = "attributes_too_large";
    /// <summary>
    /// The last two codes concern external game servers and executor run conflicts.
    /// </summary>
    public const string GameServerExternal = "game_server_external";
    public const string ExecutorRunConflict = "executor_run_conflict";
}

using System;
using System.Text.Json.Serialization;
using VelbeTec.Platform.Domain.Provisioning;

namespace VelbeTec.Platform.Application.Provisioning;

/// <summary>Projection of a room machine pool returned by the admin API and the individual-pool read endpoint.</summary>
/// <remarks>
/// <para>Wire keys are snake_case: <c>Id</c> travels as <c>Id</c>, <c>Version</c> as <c>Version</c>,
/// <c>last_error</c> is a plain string, and <c>created_at</c> / <c>updated_at</c> carry the pool's timestamps.</para>
/// <para><c>processes_on_older_version</c> defaults to <c>0</c>, <c>Tariff</c> (the current integer unit price)
/// defaults to <c>25</c>, and <c>tariff_pending</c> (the next scheduled price, if any) defaults to <c>null</c>.
/// These optional members come after <c>updated_by</c> so shorter positional constructor calls keep working.</para>
/// </remarks>
public sealed record MachinePoolDto(
    string Id,
    [property: JsonPropertyName("project_id")] string ProjectId,
    string Env,
    string Provider,
    [property: JsonPropertyName("machine_type")] string MachineType,
    [property: JsonPropertyName("executor_slug")] string ExecutorSlug,
    [property: JsonPropertyName("desired_size")] int DesiredSize,
    [property: JsonPropertyName("rooms_per_machine")] int RoomsPerMachine,
    [property: JsonPropertyName("image_version")] string ImageVersion,
    [property: JsonPropertyName("image_digest")] string ImageDigest,
    string Region,
    string Pop,
    string Phase,
    [property: JsonPropertyName("machine_count")] int MachineCount,
    [property: JsonPropertyName("machines_on_version")] int MachinesOnVersion,
    [property: JsonPropertyName("last_error")] string LastError,
    int Version,
    [property: JsonPropertyName("created_at")] DateTime CreatedAt,
    [property: JsonPropertyName("updated_at")] DateTime UpdatedAt,
    [property: JsonPropertyName("updated_by")] string UpdatedBy,
    [property: JsonPropertyName("processes_on_older_version")] int ProcessesOnOlderVersion = 0,
    int Tariff = MachinePoolTariffs.Entry,
    [property: JsonPropertyName("tariff_pending")] MachinePoolTariffPendingDto TariffPending = null);

/// <summary>The pending scheduled tariff nested on <see cref="MachinePoolDto.TariffPending"/>: the next price and
/// the instant it takes effect.</summary>
public sealed record MachinePoolTariffPendingDto(
    int Tariff,
    [property: JsonPropertyName("effective_from")] DateTime EffectiveFrom);

/// <summary>Mutable per-pool fields for <c>PUT /api/v1/room-machine-pools/:id</c>.</summary>
/// <remarks>
/// <para>The <see cref="Region"/> / <see cref="Provider"/> / <see cref="MachineType"/> / <see cref="Tariff"/>
/// members are optional with a null default; a null value leaves the corresponding pool setting unchanged.</para>
/// </remarks>
public sealed record MachinePoolPutRequest(
    [property: JsonPropertyName("desired_size")] int DesiredSize,
    [property: JsonPropertyName("rooms_per_machine")] int RoomsPerMachine,
    [property: JsonPropertyName("image_version")] string ImageVersion,
    string? Region = null,
    string? Provider = null,
    [property: JsonPropertyName("machine_type")] string? MachineType = null,
    int? Tariff = null);

using System.Text.Json.Serialization;

namespace VelbeTec.Platform.Application.Provisioning;

/// <summary>
/// Наблюдаемое состояние одной машины пула – поля <c>005_create_pool_machines.sql</c> +
/// <c>006_pool_machine_states_and_provider_allocation.sql</c> + <c>015_pool_machine_uplink_lost.sql</c>.
/// Время перехода по каждому известному <c>state</c> видно прямо здесь, чтобы полный путь
/// <c>requested → booting → ready → in_rotation → draining → dead</c> был реконструируем без
/// дополнительных запросов; <see cref="UplinkLostAt"/> – когда supervisor замолчал (<c>up</c>
/// ушёл, <c>002 §5.2.10a</c>), – параллельный признак к сегодняшним <c>draining</c>/<c>dead</c>,
/// не этап жизненного цикла.
/// </summary>
/// <param name="StartupReport">
/// Последний присланный <c>internal.report_startup</c> или <c>null</c>, пока supervisor ничего
/// не сообщал; по одной записи на каждый код спавна в этом отчёте.
/// </param>
/// <param name="Processes">
/// Фактическая сборка процессов машины из supervisor-а (<c>internal.report_running</c>,
/// <c>005 §14.1</c>) или <c>null</c>, пока этого ни разу не было: в отличие от
/// <see cref="StartupReport"/>, в котором перечислено только то, что supervisor уже *попытался*
/// поднять, здесь – то, что воркер *заявляет* о своей сборке. Админка сверяет оба поля с «как
/// отдаём наружу» – см. <c>005 §14.2</c>.
/// </param>
public sealed record PoolMachineDto(
    string Id,
    [property: JsonPropertyName("pool_id")] string PoolId,
    string State,
    [property: JsonPropertyName("provider_machine_id")] string? ProviderMachineId,
    [property: JsonPropertyName("image_version")] string ImageVersion,
    [property: JsonPropertyName("image_digest")] string ImageDigest,
    [property: JsonPropertyName("room_count")] int RoomCount,
    [property: JsonPropertyName("last_error")] string? LastError,
    [property: JsonPropertyName("requested_at")] DateTime RequestedAt,
    [property: JsonPropertyName("booting_at")] DateTime? BootingAt,
    [property: JsonPropertyName("ready_at")] DateTime? ReadyAt,
    [property: JsonPropertyName("in_rotation_at")] DateTime? InRotationAt,
    [property: JsonPropertyName("draining_at")] DateTime? DrainingAt,
    [property: JsonPropertyName("dead_at")] DateTime? DeadAt,
    [property: JsonPropertyName("uplink_lost_at")] DateTime? UplinkLostAt = null,
    [property: JsonPropertyName("startup_report")] IReadOnlyList<StartupReportDto>? StartupReport = null,
    [property: JsonPropertyName("processes")] IReadOnlyList<MachineProcessDto>? Processes = null);

using System.Text.Json.Serialization;

namespace VelbeTec.Platform.Application.Provisioning;

/// <summary>
/// Тело запроса <c>POST /v1/pool-machines/attach</c>: устройство что-то уже арендовало
/// (Hetzner Cloud), и platform-server берёт его под учёт.
/// </summary>
public sealed record MachineAttachRequest([property: JsonPropertyName("provider_machine_id")] string ProviderMachineId);

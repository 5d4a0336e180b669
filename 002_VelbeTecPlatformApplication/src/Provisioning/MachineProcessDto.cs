using System.Text.Json.Serialization;

namespace VelbeTec.Platform.Application.Provisioning;

/// <summary>
/// Один работающий за сейчас процесс машины пула – как его заявил сам supervisor-воркер
/// (<c>internal.report_running</c>, <c>005 §14.1</c>): «этот процесс у меня запущен прямо сейчас»
/// – это не то же самое, что ответ UDM – «я получил твой запрос и обещаю поднять помещение»
/// – между ними вся прошлая диагностическая путаница (см. <c>005 §14.2</c>). Элемент
/// <c>PoolMachineDto.Processes</c>: <c>null</c> – машина ещё ни разу не сообщала фактическую
/// сборку (старая supervisor-ия или свежая машина).
/// </summary>
/// <param name="DeploymentId">Идентификатор экземпляра GDD, под которым работает процесс.</param>
/// <param name="RoomName">Код помещения, например <c>"casino1"</c>.</param>
/// <param name="ImageVersion">Версия образа процесса.</param>
/// <param name="ImageDigest">Дайджест (<c>sha256:…</c>) просмотренного образа GDD или <c>null</c>, пока не заявлен.</param>
public sealed record MachineProcessDto(
    [property: JsonPropertyName("deployment_id")] string DeploymentId,
    [property: JsonPropertyName("room_name")] string RoomName,
    [property: JsonPropertyName("image_version")] string ImageVersion,
    [property: JsonPropertyName("image_digest")] string? ImageDigest = null);

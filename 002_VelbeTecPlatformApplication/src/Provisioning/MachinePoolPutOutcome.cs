namespace VelbeTec.Platform.Application.Provisioning;

/// <summary>
/// Ответ на <c>PUT /v1/machine-pools/{pool_id}</c>: снимок пула и признак, создан ли он только что.
/// </summary>
/// <param name="Pool">Пул (после вставки или существующая запись).</param>
/// <param name="Created">
/// <c>true</c> — создана новая запись (контроллер возвращает 201 Created);
/// <c>false</c> — пул уже существовал (контроллер возвращает 200 OK).
/// </param>
public sealed record MachinePoolPutOutcome(MachinePoolDto Pool, bool Created);

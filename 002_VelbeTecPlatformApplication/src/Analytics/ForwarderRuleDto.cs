using System.Collections.Generic;

namespace VelbeTec.Platform.Application.Analytics;

/// <summary>
/// Pravilo peredači: kakoe vhodnoe sobytie v kakoe vyhodnoe otobražaetsja
/// (CONTRACTS.md §2.3).
/// </summary>
/// <param name="Id">id pravila.</param>
/// <param name="EventType">Tip vhodnogo sobytija.</param>
/// <param name="DstName">Imja vyhodnogo sobytija.</param>
/// <param name="Enabled">Vključeno li pravilo.</param>
/// <param name="Mapping">Stroki otobraženija polej.</param>
public sealed record ForwarderRuleDto(
    string Id,
    string EventType,
    string DstName,
    bool Enabled,
    IReadOnlyList<MappingEntryDto> Mapping);

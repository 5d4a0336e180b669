using System;
using System.Collections.Generic;
using System.Text.Json;

namespace VelbeTec.Platform.Application.Matchmaking;

/// 一个空闲对局房间在大厅列表中的公开视图。RoomName 是房间名。
///
/// Players/Capacity/AgeSec 是聚合数字，跟 roomName 一样公开，不携带用户标识。
///
/// State 是托管器声明的生命周期阶段（如 "lobby" / "battle"）。
///
/// PlacementState 是服务器侧分桶（与 State 分开），表达新加入者该不该被放进来，
/// 常见值如 "normal"、"overflow"、"protected"。
///
/// Closing/Open/DrainUntil/DrainCause 描述房间是否仍接受加入以及排空的时限和原因。
/// Connect/Attributes/Peer 保留原始 JSON 字段，不解码。
public sealed record RoomListItem(
    string RoomName,
    int Players,
    int Capacity,
    int AgeSec,
    string State,
    bool Closing,
    string PlacementState,
    bool Open,
    DateTimeOffset? DrainUntil,
    string? DrainCause = null,
    JsonElement? Connect = null,
    string? Region = null,
    JsonElement? Attributes = null,
    string? InstanceId = null,
    JsonElement? Peer = null);

/// 供查询的大厅入口过滤器。只收结构化参数（placementState、region、attributes），
/// 都是可选的过滤维度。
public sealed record RoomBrowseFilter(
    string? PlacementState = null,
    string? Region = null,
    IReadOnlyDictionary<string, string>? Attributes = null);

/// 房间浏览器上的房间行/卡片 DTO：Players/Capacity/State/PlacementState/Region/Attributes/Connect。
/// StableGroup、IP/端口、IdleSince、instanceId 都没有，是设计如此。
/// State 可以为 null；Attributes/Connect 保留原始 JSON 字段，不解码。
public sealed record RoomBrowseItem(
    string RoomName,
    int Players,
    int Capacity,
    string? State,
    string PlacementState,
    string? Region,
    JsonElement? Attributes,
    JsonElement? Connect);

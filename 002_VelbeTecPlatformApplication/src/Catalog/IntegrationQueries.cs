/*
 * Defines the JSON contracts for connecting a store integration and later patching its sync
 * settings. A connect request carries one credentials variant, chosen by a "kind" discriminator,
 * plus optional free-form metadata, an optional settings block and an optional top-level auto-sync
 * flag. A patch request has only the two nullable sync fields.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.Json.Serialization;

namespace VelbeTec.Platform.Application.Catalog;

/// <summary>
/// Default sync controls.
/// </summary>
public sealed record IntegrationSettingsDto(
    [property: JsonPropertyName("auto_sync_on_publish"),
        Description("Automatically push store SKUs whenever an item/storefront is published.")]
    bool AutoSyncOnPublish,
    [property: JsonPropertyName("sync_locales"),
        Description("Which localizations to sync (e.g. 'all', or a comma-separated locale list).")]
    string SyncLocales,
    [property: JsonPropertyName("treat_inactive_as_mismatch"),
        Description("Treat an inactive store-side product as a mapping mismatch.")]
    bool TreatInactiveAsMismatch);

/// <summary>
/// System.Text.Json reads "kind" to pick the subtype, so
/// {"kind":"oauth2","refresh_token":"…","client_id":"…"} binds to CredentialsOAuth2. By default the
/// discriminator must be the first property in the object.
/// </summary>
[JsonPolymorphic(TypeDiscriminatorPropertyName = "kind")]
[JsonDerivedType(typeof(CredentialsApiKey), "api_key")]
[JsonDerivedType(typeof(CredentialsOAuth2), "oauth2")]
[JsonDerivedType(typeof(CredentialsServiceAccount), "service_account")]
[JsonDerivedType(typeof(CredentialsAppleConnect), "app_store_connect")]
public abstract record IntegrationCredentialsBase;

public sealed record CredentialsApiKey([property: JsonPropertyName("api_key")] string ApiKey) : IntegrationCredentialsBase;
/// <summary>
/// Both values are required positional parameters, so each maps to its own snake_case field.
/// </summary>
public sealed record CredentialsOAuth2(
    [property: JsonPropertyName("refresh_token")] string RefreshToken,
    [property: JsonPropertyName("client_id")] string ClientId) : IntegrationCredentialsBase;
public sealed record CredentialsServiceAccount([property: JsonPropertyName("service_account_json")] string ServiceAccountJson) : IntegrationCredentialsBase;
public sealed record CredentialsAppleConnect(
    [property: JsonPropertyName("issuer_id")] string IssuerId,
    [property: JsonPropertyName("key_id")] string KeyId,
    [property: JsonPropertyName("p8_pem")] string P8Pem,
    [property: JsonPropertyName("bundle_id")] string BundleId,
    [property: JsonPropertyName("team_id")] string TeamId) : IntegrationCredentialsBase;

/// <summary>
/// Credentials, Metadata and Settings have no explicit JSON names, so their keys follow the
/// serializer's naming policy. Metadata values typed as object arrive as JsonElement, not as CLR
/// primitives.
/// </summary>
public sealed record IntegrationConnectRequest(
    IntegrationCredentialsBase Credentials,
    IReadOnlyDictionary<string, object?>? Metadata,
    IntegrationSettingsDto? Settings,
    [property: JsonPropertyName("auto_sync_on_publish")] bool? AutoSyncOnPublish);

/// <summary>
/// Nullable fields cannot tell an explicit JSON null from an omitted key, since both deserialize to
/// null.
/// </summary>
public sealed record IntegrationPatchRequest(
    [property: JsonPropertyName("auto_sync_on_publish"),
        Description("Deprecated top-level shortcut for settings.auto_sync_on_publish. If both are sent, the value inside `settings` wins. Omit to leave unchanged.")]
    bool? AutoSyncOnPublish,
    [property: Description("Full sync-settings object; when provided it REPLACES the whole settings block (all fields are written). Omit to leave settings unchanged.")]
    IntegrationSettingsDto? Settings);

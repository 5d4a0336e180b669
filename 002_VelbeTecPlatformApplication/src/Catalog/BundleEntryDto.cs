/*
 * Positional record for one bundle line: an item id, its quantity and a note.
 */
namespace VelbeTec.Platform.Application.Catalog;

public sealed record BundleEntryDto(
    string ItemId,
    int Quantity,
    string Note
);

/*
 * Plain enums for records element, field, increment and upsert kinds. They carry no converter
 * attribute, so member order fixes each numeric value.
 */
namespace VelbeTec.Platform.Application.Records;

public enum RecordsElementKind
{
    Entity,
    Part
}

public enum RecordsFieldKind
{
    Primitive,
    Relation,
    Inclusion
}

public enum TypedIncrementOutcome
{
    Unsupported,
    Applied,
    NotFound,
    Rejected
}

public enum TypedUpsertOutcome
{
    Created,
    Updated
}

public enum UpsertMode
{
    Seed,
    Managed
}

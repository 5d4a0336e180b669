namespace VelbeTec.Platform.Domain.ApiKeys;

using VelbeTec.Platform.Domain.Common;

/// <summary>A client key's plaintext secret, remembered so examples and snippets can show a working key.</summary>
public class ExampleClientKey : Entity
{
}

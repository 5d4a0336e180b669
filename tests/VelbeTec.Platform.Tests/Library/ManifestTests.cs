using VelbeTec.Platform.Application.FunctionBuild;

namespace VelbeTec.Platform.Tests.Library;

/// <summary>L1: a function's platform.json is read and checked.</summary>
public class ManifestTests
{
    [Fact]
    public void Parse_accepts_a_valid_manifest_and_rejects_one_without_a_kind()
    {
        var m = PlatformManifestReader.Parse("""
            {"name":"match-score","kind":"cloud_function","language":"csharp","entry":"Game.Score",
             "sdk_version":"1.0.0","description":"scores","triggers":[{"type":"http"}]}
            """);
        Assert.Equal("match-score", m.Name);

        var ex = Assert.Throws<ManifestValidationException>(() => PlatformManifestReader.Parse("""
            {"name":"match-score","language":"csharp","entry":"Game.Score","sdk_version":"1.0.0","description":"x"}
            """));
        Assert.Contains(ex.Errors, e => e.StartsWith("kind must be one of"));
    }
}

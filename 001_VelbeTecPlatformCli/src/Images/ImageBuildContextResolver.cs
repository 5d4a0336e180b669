using System.Xml.Linq;
using VelbeTec.Platform.Cli.Output;

namespace VelbeTec.Platform.Cli.Images;

/// <summary>What <c>image push</c> builds: the context directory, the Dockerfile, and whether the CLI wrote it.</summary>
public sealed record ImageBuildContext(string ContextDirectory, string DockerfilePath, bool Generated);

/// <summary>
/// Resolves the build context and Dockerfile of <c>image push</c>. An explicit <c>--dockerfile</c> wins, then
/// <c>&lt;src&gt;/Dockerfile</c>; a C# game server (one <c>.csproj</c> in the context) with neither gets a
/// Dockerfile written for it into a temp directory, so the source tree is left as it is.
/// </summary>
public static class ImageBuildContextResolver
{
    public static ImageBuildContext Resolve(string src, string? dockerfile)
    {
        var context = Path.GetFullPath(src);
        if (!Directory.Exists(context))
        {
            throw new CliError($"build context {context} does not exist", hint: "pass the game server's directory with --src.",
                code: "context_not_found");
        }

        if (dockerfile is not null)
        {
            var given = Path.GetFullPath(dockerfile);
            return File.Exists(given)
                ? new ImageBuildContext(context, given, false)
                : throw new CliError($"Dockerfile {given} does not exist", hint: "check the --dockerfile path.",
                    code: "dockerfile_not_found");
        }

        var own = Path.Combine(context, "Dockerfile");
        if (File.Exists(own))
        {
            return new ImageBuildContext(context, own, false);
        }

        var projects = Directory.GetFiles(context, "*.csproj", SearchOption.TopDirectoryOnly);
        if (projects.Length != 1)
        {
            throw new CliError(
                $"no Dockerfile in {context}",
                projects.Length == 0
                    ? "the CLI writes one only for a C# game server, and there is no .csproj here."
                    : $"the CLI writes one only for a single C# project, and there are {projects.Length} .csproj files here.",
                "add a Dockerfile, pass --dockerfile <path>, or point --src at the game server's project directory.",
                code: "dockerfile_not_found");
        }

        var path = Path.Combine(Path.GetTempPath(), "velbetec-image-" + Guid.NewGuid().ToString("N"), "Dockerfile");
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, CSharpServerDockerfile(projects[0]));
        return new ImageBuildContext(context, path, true);
    }

    /// <summary>A two-stage build: publish with the .NET SDK, run the published assembly on the ASP.NET runtime.</summary>
    private static string CSharpServerDockerfile(string project)
    {
        var assembly = XDocument.Load(project).Descendants("AssemblyName").Select(e => e.Value.Trim())
            .FirstOrDefault(v => v.Length > 0) ?? Path.GetFileNameWithoutExtension(project);
        return $"""
            # Written by `velbetec image push` for a C# game server without a Dockerfile.
            FROM mcr.microsoft.com/dotnet/sdk:10.0 AS build
            WORKDIR /src
            COPY . .
            RUN dotnet publish "{Path.GetFileName(project)}" -c Release -o /app

            FROM mcr.microsoft.com/dotnet/aspnet:10.0
            WORKDIR /app
            COPY --from=build /app .
            ENTRYPOINT ["dotnet", "{assembly}.dll"]

            """;
    }
}

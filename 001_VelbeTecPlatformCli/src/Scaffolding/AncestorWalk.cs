namespace VelbeTec.Platform.Cli.Scaffolding;

/// <summary>The two steps every upward directory walk shares: where it starts and where a repository ends it.</summary>
public static class AncestorWalk
{
    /// <summary>The directory itself when it exists, else its nearest existing ancestor; null when none exists.</summary>
    public static DirectoryInfo? FirstExistingAncestor(string path)
    {
        var directory = new DirectoryInfo(Path.GetFullPath(path));
        while (directory is not null && !directory.Exists) directory = directory.Parent;
        return directory;
    }

    /// <summary>A directory holding <c>.git</c> (a directory, or a file in a worktree) is a repository's root.</summary>
    public static bool IsRepositoryRoot(string directory)
    {
        var git = Path.Combine(directory, ".git");
        return Directory.Exists(git) || File.Exists(git);
    }
}

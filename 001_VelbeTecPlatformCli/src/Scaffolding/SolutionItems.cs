using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace VelbeTec.Platform.Cli.Scaffolding;

/// <summary>
/// Lists scaffolded files under the solution's <c>Solution Items</c> folder, so they show up
/// where a developer looks.
///
/// For a <c>.sln</c> this writes text in place, appending nothing when every file is already
/// listed; for a <c>.slnx</c> it edits the XML.
/// </summary>
public static class SolutionItems
{
    // Stable, well-known identifiers (VS writes the same constants).
    private const string SolutionFolderTypeGuid = "{2150E333-8FDC-42A3-9474-1A3956D46DE8}";
    private const string SlnxFolderName = "/Solution Items/";

    /// <summary>
    /// Adds each forward-slash relative path, creating the folder if the solution has none. A
    /// path already listed is left alone, so re-running never duplicates a row.
    /// </summary>
    public static void Add(string solutionPath, IReadOnlyList<string> relativeFiles)
    {
        // An empty list returns before the solution is even opened, so no file is read or
        // rewritten.
        if (relativeFiles.Count == 0)
        {
            return;
        }

        if (solutionPath.EndsWith(".slnx", StringComparison.OrdinalIgnoreCase))
        {
            AddToSlnx(solutionPath, relativeFiles);
        }
        else
        {
            AddToSln(solutionPath, relativeFiles);
        }
    }

    private static void AddToSlnx(string solutionPath, IReadOnlyList<string> relativeFiles)
    {
        XDocument document;
        try
        {
            document = XDocument.Load(solutionPath);
        }
        catch (System.Xml.XmlException)
        {
            // Only XML parse errors are swallowed; a missing file or an access failure still
            // propagates to the caller.
            return; // a malformed solution is left untouched
        }

        var root = document.Root;
        if (root is null || root.Name.LocalName != "Solution")
        {
            return;
        }

        var folder = root.Elements("Folder")
            .FirstOrDefault(e => string.Equals((string?)e.Attribute("Name"), SlnxFolderName, StringComparison.Ordinal));
        if (folder is null)
        {
            folder = new XElement("Folder", new XAttribute("Name", SlnxFolderName));
            // AddFirst puts a new folder ahead of the existing projects; an existing folder keeps
            // its position.
            root.AddFirst(folder);
        }

        // Existing paths are compared case-insensitively, so "Docs/A.md" already listed blocks a
        // new "docs/a.md".
        var listed = folder.Elements("File")
            .Select(e => (string?)e.Attribute("Path"))
            .Where(p => p is not null)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

        foreach (var file in relativeFiles.Select(Forward))
        {
            if (listed.Add(file))
            {
                folder.Add(new XElement("File", new XAttribute("Path", file)));
            }
        }

        // XDocument's ToString omits any XML declaration, so a declaration in the original file is
        // dropped on save.
        File.WriteAllText(solutionPath, document + Environment.NewLine);
    }

    private static void AddToSln(string solutionPath, IReadOnlyList<string> relativeFiles)
    {
        var original = File.ReadAllText(solutionPath);
        // A file counts as listed only on the exact tab-indented "path = path" row, so a row
        // written with other spacing is added again.
        var missing = relativeFiles
            .Select(Forward)
            .Where(f => !original.Contains("\t\t" + f + " = " + f, StringComparison.Ordinal))
            .ToList();

        if (missing.Count == 0)
        {
            return;
        }

        var rows = new System.Text.StringBuilder();
        foreach (var file in missing)
        {
            rows.Append("\t\t").Append(file).Append(" = ").AppendLine(file);
        }

        var existing = original.IndexOf("Project(\"" + SolutionFolderTypeGuid + "\") = \"Solution Items\",", StringComparison.OrdinalIgnoreCase);
        var existingEnd = existing < 0 ? -1 : original.IndexOf("\nEndProject", existing, StringComparison.Ordinal);
        if (existingEnd >= 0)
        {
            var itemsSection = original.IndexOf("ProjectSection(SolutionItems) = preProject", existing, StringComparison.Ordinal);
            int insertAt;
            string inserted;
            if (itemsSection >= 0 && itemsSection < existingEnd)
            {
                insertAt = original.IndexOf('\n', itemsSection) + 1;
                inserted = rows.ToString();
            }
            else
            {
                insertAt = existingEnd + 1;
                inserted = "\tProjectSection(SolutionItems) = preProject" + Environment.NewLine + rows + "\tEndProjectSection" + Environment.NewLine;
            }

            File.WriteAllText(solutionPath, original[..insertAt] + inserted + original[insertAt..]);
            return;
        }

        var section = new System.Text.StringBuilder();
        // When the solution has no Solution Items project yet, a fresh one with a new GUID is
        // appended.
        section.Append("Project(\"").Append(SolutionFolderTypeGuid).Append("\") = \"Solution Items\", \"Solution Items\", \"")
            .Append(Guid.NewGuid().ToString("B").ToUpperInvariant()).AppendLine("\"");
        section.AppendLine("\tProjectSection(SolutionItems) = preProject");
        section.Append(rows);

        section.AppendLine("\tEndProjectSection");
        section.AppendLine("EndProject");

        // Insert before the global section so the block lands among the other projects.
        var global = original.IndexOf("\nGlobal\r", StringComparison.Ordinal);
        if (global < 0)
        {
            global = original.IndexOf("\nGlobal\n", StringComparison.Ordinal);
        }

        if (global < 0)
        {
            File.AppendAllText(solutionPath, section.ToString());
            return;
        }

        // Slicing at global + 1 keeps the newline before "Global" in the first half, so the block
        // starts on its own line.
        File.WriteAllText(solutionPath, original[..(global + 1)] + section + original[(global + 1)..]);
    }

    private static string Forward(string path) => path.Replace('\\', '/');
}

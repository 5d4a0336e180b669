namespace VelbeTec.Platform.Application.Projects;

using Domain.Organization;

// Guards a Project before it is persisted: an empty Slug would break the composite
// service name built from it, so it throws before the row reaches the insert.
public static class ProjectInvariants
{
    public static void EnsureInsertable(Project project)
    {
        // Null, empty and whitespace-only Slugs all throw. Name and Id only appear in the message
        // and are never checked.
        if (string.IsNullOrWhiteSpace(project.Slug))
        {
            throw new InvalidOperationException(
                $"Project '{project.Name}' (id={project.Id}) was inserted without a Slug. " +
                "Slug is required for the composite Cloud Run service name " +
                "(<orgSlug>-<projectSlug>-<functionSlug>); fill it before persisting.");
        }
    }
}

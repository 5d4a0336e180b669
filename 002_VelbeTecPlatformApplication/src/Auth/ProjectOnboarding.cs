using VelbeTec.Platform.Application.Projects;

namespace VelbeTec.Platform.Application.Auth;

// Onboarding wizard payload sent by the Projekte screen when an
// authenticated user creates their very first project. No
// OrganizationId on purpose, so the wizard stays single-step.
public sealed record ProjectOnboardingRequest(
    string Name,
    string Region,
    bool? UseExample,
    ProjectIconDto? Icon = null);

// What onboarding hands back: the freshly created project plus a
// session for that project. The session carries the refresh token;
// there is no challenge in this response.
public sealed record ProjectOnboardingResponseDto(
    ProjectDto Project,
    AuthSessionDto Session);

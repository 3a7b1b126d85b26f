/*
 * MediatR request for creating an organization, answered with a Guid.
 */
using MediatR;

namespace MeldaLix.Application.Organizations.Commands.CreateOrganization;

public record CreateOrganizationCommand(
    string Name,
    bool IsActive = true) : IRequest<Guid>;

/*
 * Handles a create-organization request: a null, empty or whitespace-only name is rejected by the
 * guard before anything is added, then an Organization is built with a newly generated id, the
 * trimmed name and the requested active flag, saved through the application database context, and
 * its id is returned.
 */
using Ardalis.GuardClauses;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Organizations.Commands.CreateOrganization;

public class CreateOrganizationCommandHandler : IRequestHandler<CreateOrganizationCommand, Guid>
{
    private readonly IApplicationDbContext _context;

    public CreateOrganizationCommandHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<Guid> Handle(CreateOrganizationCommand request, CancellationToken cancellationToken)
    {
        // Guard clause
        Guard.Against.NullOrWhiteSpace(request.Name);

        // Create a new organization
        var entity = new Organization
        {
            Id = Guid.NewGuid(),
            Name = request.Name.Trim(),
            IsActive = request.IsActive
        };

        // Add it to the database
        _context.Organizations.Add(entity);
        await _context.SaveChangesAsync(cancellationToken);

        // The id is assigned in code before saving, so it can be returned directly without reading
        // back a database-generated key.
        return entity.Id;
    }
}

/*
 * Answers a single-provider detail query by loading the provider, its entity links and each linked
 * entity without change tracking, and returns NotFound when no row has the requested id. Only when
 * CreatedBy parses as a Guid does it run a second query for the creator's display name. It then
 * maps everything into a detail DTO wrapped in a success result.
 */
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Entities;
using Ardalis.Result;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.EntityProviders.Queries.GetEntityProviderDetail;

public class GetEntityProviderDetailQueryHandler : IRequestHandler<GetEntityProviderDetailQuery, Result<EntityProviderDetailDto>>
{
    private readonly IApplicationDbContext _context;

    public GetEntityProviderDetailQueryHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<Result<EntityProviderDetailDto>> Handle(GetEntityProviderDetailQuery request, CancellationToken cancellationToken)
    {
        var provider = await _context.EntityProviders
            .AsNoTracking()
            .Include(p => p.EntityLinks)
            .ThenInclude(l => l.Entity)
            .FirstOrDefaultAsync(p => p.Id == request.Id, cancellationToken);

        if (provider is null)
            return Result<EntityProviderDetailDto>.NotFound();

        string? createdByName = null;
        // CreatedBy is a string, so a blank or non-Guid value skips the user lookup and leaves
        // CreatedByName null.
        if (!string.IsNullOrWhiteSpace(provider.CreatedBy) && Guid.TryParse(provider.CreatedBy, out var creatorId))
        {
            createdByName = await _context.Users
                .Where(u => u.Id == creatorId)
                .Select(u => string.IsNullOrWhiteSpace(u.UserName) ? u.Email : u.UserName)
                .FirstOrDefaultAsync(cancellationToken);
        }

        var dto = new EntityProviderDetailDto(
            Id: provider.Id,
            Entities: provider.EntityLinks
                .OrderBy(l => l.Entity.LegalName)
                .Select(l => new EntityLinkDto(l.EntityId, l.Entity.LegalName))
                .ToList(),
            ProviderName: provider.ProviderName,
            Npi: provider.Npi,
            Ssn: provider.Ssn,
            Credential: provider.Credential,
            ProviderType: provider.ProviderType,
            PrimarySpecialty: provider.PrimarySpecialty,
            IsActive: provider.IsActive
        )
        {
            CreatedAt = provider.CreatedAt,
            UpdatedAt = provider.UpdatedAt,
            CreatedByName = createdByName
        };

        return Result<EntityProviderDetailDto>.Success(dto);
    }
}

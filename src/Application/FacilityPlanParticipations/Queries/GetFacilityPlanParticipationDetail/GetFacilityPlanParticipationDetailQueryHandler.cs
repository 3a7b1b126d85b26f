/*
 * Loads one facility-plan participation by id without change tracking, together with its facility,
 * its plan, the plan's payer and its own payer, and maps it to a detail record. It returns a
 * not-found result when no row matches the id. Otherwise a second query resolves the creator's
 * display name before the record is built.
 */
using AutoMapper;
using MeldaLix.Application.Common.Interfaces;
using Microsoft.EntityFrameworkCore;
using Ardalis.Result;
using MediatR;

namespace MeldaLix.Application.FacilityPlanParticipations.Queries.GetFacilityPlanParticipationDetail;

public class GetFacilityPlanParticipationDetailQueryHandler : IRequestHandler<GetFacilityPlanParticipationDetailQuery, Result<FacilityPlanParticipationDetailDto>>
{
    private readonly IApplicationDbContext _context;

    public GetFacilityPlanParticipationDetailQueryHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<Result<FacilityPlanParticipationDetailDto>> Handle(GetFacilityPlanParticipationDetailQuery request, CancellationToken cancellationToken)
    {
        var participation = await _context.FacilityPlanParticipations
            .AsNoTracking()
            .Include(p => p.Facility)
            .Include(p => p.Plan)
                .ThenInclude(p => p!.Payer)
            .Include(p => p.Payer)
            .FirstOrDefaultAsync(p => p.Id == request.Id, cancellationToken);

        if (participation == null)
            return Result.NotFound();

        string? createdByName = null;
        // The creator lookup runs only when CreatedBy parses as a GUID; null, blank or any other
        // text leaves CreatedByName null instead of failing.
        if (!string.IsNullOrWhiteSpace(participation.CreatedBy) && Guid.TryParse(participation.CreatedBy, out var creatorId))
        {
            createdByName = await _context.Users
                .Where(u => u.Id == creatorId)
                .Select(u => string.IsNullOrWhiteSpace(u.UserName) ? u.Email : u.UserName)
                .FirstOrDefaultAsync(cancellationToken);
        }

        return Result.Success(new FacilityPlanParticipationDetailDto(
            participation.Id,
            participation.FacilityId,
            participation.PlanId,
            participation.PayerId,
            participation.Payer.PayerName,
            participation.Facility?.Name,
            participation.Plan?.PlanName,
            participation.Plan?.Payer != null ? $"{participation.Plan.PlanName} ({participation.Plan.Payer.PayerName})" : participation.Plan?.PlanName,
            participation.ParticipationStatus,
            participation.EffectiveFrom,
            participation.EffectiveTo,
            participation.Source,
            participation.IsActive)
        {
            CreatedAt = participation.CreatedAt,
            UpdatedAt = participation.UpdatedAt,
            CreatedByName = createdByName
        });
    }
}

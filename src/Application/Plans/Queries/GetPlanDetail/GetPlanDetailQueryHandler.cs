/*
 * Loads one plan by id, with its payer, and maps it to a detail DTO wrapped in a Result. A missing
 * plan gives a not-found result. Otherwise the creator's display name is looked up in a second
 * query, but only when the stored creator value parses as a Guid.
 */
using Ardalis.Result;
using MeldaLix.Application.Common.Interfaces;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Plans.Queries.GetPlanDetail;

public class GetPlanDetailQueryHandler : IRequestHandler<GetPlanDetailQuery, Result<PlanDetailDto>>
{
    private readonly IApplicationDbContext _context;

    public GetPlanDetailQueryHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<Result<PlanDetailDto>> Handle(GetPlanDetailQuery request, CancellationToken cancellationToken)
    {
        // The read is untracked, and Include pulls in Payer with the plan so the payer's name can
        // be copied into the DTO.
        var plan = await _context.Plans
            .AsNoTracking()
            .Include(p => p.Payer)
            .FirstOrDefaultAsync(p => p.Id == request.Id, cancellationToken);

        if (plan is null)
            return Result.NotFound();

        string? createdByName = null;
        // A blank or non-Guid CreatedBy, such as a plain name, skips the user query and leaves the
        // creator name null.
        if (!string.IsNullOrWhiteSpace(plan.CreatedBy) && Guid.TryParse(plan.CreatedBy, out var creatorId))
        {
            createdByName = await _context.Users
                .Where(u => u.Id == creatorId)
                .Select(u => string.IsNullOrWhiteSpace(u.UserName) ? u.Email : u.UserName)
                .FirstOrDefaultAsync(cancellationToken);
        }

        var dto = new PlanDetailDto(
            plan.Id,
            plan.PayerId,
            plan.Payer?.PayerName,
            plan.OrganizationId,
            plan.PlanName,
            plan.State,
            plan.Aliases,
            plan.PlanIdPrefix,
            plan.PlanCategory,
            plan.PlanType,
            plan.PlanProduct,
            plan.PlanFunding,
            plan.OonBenefits,
            plan.TypicalCopay,
            plan.PlanResponsibilityPct,
            plan.PatientResponsibilityPct,
            plan.TypicalDeductible,
            plan.OopMax,
            plan.NsaEligible,
            plan.NsaCategory,
            plan.ProviderParticipationApplicable,
            plan.TimelyFilingInitialDays,
            plan.TimelyFilingResubmissionDays,
            plan.TimelyFilingAppealDays,
            plan.Status)
        {
            CreatedAt = plan.CreatedAt,
            UpdatedAt = plan.UpdatedAt,
            CreatedByName = createdByName
        };

        return Result.Success(dto);
    }
}

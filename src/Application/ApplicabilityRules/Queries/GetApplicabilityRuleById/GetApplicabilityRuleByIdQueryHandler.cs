/*
 * Answers a request for one fee schedule applicability rule by its id: it reads the matching row
 * without change tracking, copies its fields into an ApplicabilityRuleDto, and throws
 * NotFoundException when no row has that id.
 */
using MeldaLix.Application.ApplicabilityRules.Queries.GetApplicabilityRules;
using MeldaLix.Application.Common.Exceptions;
using MeldaLix.Application.Common.Interfaces;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.ApplicabilityRules.Queries.GetApplicabilityRuleById;

public class GetApplicabilityRuleByIdQueryHandler
    : IRequestHandler<GetApplicabilityRuleByIdQuery, ApplicabilityRuleDto>
{
    /// <summary>
    /// Database context supplied through the constructor; this handler only reads from it.
    /// </summary>
    private readonly IApplicationDbContext _context;

    public GetApplicabilityRuleByIdQueryHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<ApplicabilityRuleDto> Handle(
        GetApplicabilityRuleByIdQuery request,
        CancellationToken cancellationToken)
    {
        // AsNoTracking suits this read-only lookup, since the returned entity is never saved back
        // through the context.
        var rule = await _context.FeeScheduleApplicabilityRules
            .AsNoTracking()
            .FirstOrDefaultAsync(r => r.Id == request.Id, cancellationToken);

        // FirstOrDefaultAsync yields null when no rule has the id, so a missing id becomes a
        // NotFoundException rather than a null DTO.
        if (rule is null)
            throw new NotFoundException(nameof(Domain.Entities.FeeScheduleApplicabilityRule), request.Id);

        // Arguments are positional, so their order must match the DTO constructor's parameter
        // order.
        return new ApplicabilityRuleDto(
            rule.Id, rule.SortOrder, rule.RuleSetName, rule.DisplayName,
            rule.ResponsiblePayerEntityType, rule.PrimaryPayerEntityType,
            rule.ResponsiblePlanType, rule.PrimaryPlanType,
            rule.ProviderParticipation, rule.PayerCategory,
            rule.FeeScheduleApplied, rule.FallbackFeeScheduleApplied,
            rule.MerCalculationScope, rule.IsActive,
            rule.State, rule.PlaceOfService,
            rule.PrimaryFeeScheduleId, rule.Modifier,
            rule.EffectiveStartDate, rule.EffectiveEndDate, rule.MultiplierPct);
    }
}

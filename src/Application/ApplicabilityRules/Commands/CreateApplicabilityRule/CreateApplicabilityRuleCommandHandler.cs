/*
 * Creates a fee schedule applicability rule from the request, cleans up its text fields, adds it
 * to the injected database context and saves it, then returns the new rule's id.
 */
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using MediatR;

namespace MeldaLix.Application.ApplicabilityRules.Commands.CreateApplicabilityRule;

public class CreateApplicabilityRuleCommandHandler : IRequestHandler<CreateApplicabilityRuleCommand, Guid>
{
    private readonly IApplicationDbContext _context;

    public CreateApplicabilityRuleCommandHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<Guid> Handle(CreateApplicabilityRuleCommand request, CancellationToken cancellationToken)
    {
        // The id is generated here, so it is known before saving. Required text fields are trimmed
        // directly, so a null RuleSetName, DisplayName or ResponsiblePayerEntityType throws. A
        // null PrimaryPayerEntityType becomes an empty string. A blank State, PlaceOfService or
        // Modifier becomes null, so "  " gives null and " CA " gives "CA".
        var entity = new FeeScheduleApplicabilityRule
        {
            Id = Guid.NewGuid(),
            SortOrder = request.SortOrder,
            RuleSetName = request.RuleSetName.Trim(),
            DisplayName = request.DisplayName.Trim(),
            ResponsiblePayerEntityType = request.ResponsiblePayerEntityType.Trim(),
            ResponsiblePlanType = request.ResponsiblePlanType,
            PrimaryPayerEntityType = request.PrimaryPayerEntityType?.Trim() ?? string.Empty,
            PrimaryPlanType = request.PrimaryPlanType,
            ProviderParticipation = request.ProviderParticipation,
            PayerCategory = request.PayerCategory,
            FeeScheduleApplied = request.FeeScheduleApplied,
            FallbackFeeScheduleApplied = request.FallbackFeeScheduleApplied,
            MerCalculationScope = request.MerCalculationScope,
            IsActive = request.IsActive,
            State = string.IsNullOrWhiteSpace(request.State) ? null : request.State.Trim(),
            PlaceOfService = string.IsNullOrWhiteSpace(request.PlaceOfService) ? null : request.PlaceOfService.Trim(),
            PrimaryFeeScheduleId = request.PrimaryFeeScheduleId,
            Modifier = string.IsNullOrWhiteSpace(request.Modifier) ? null : request.Modifier.Trim(),
            EffectiveStartDate = request.EffectiveStartDate,
            EffectiveEndDate = request.EffectiveEndDate,
            MultiplierPct = request.MultiplierPct,
        };

        _context.FeeScheduleApplicabilityRules.Add(entity);
        // Add only tracks the entity; nothing is written until this save. If the save throws, no
        // id is returned.
        await _context.SaveChangesAsync(cancellationToken);

        return entity.Id;
    }
}

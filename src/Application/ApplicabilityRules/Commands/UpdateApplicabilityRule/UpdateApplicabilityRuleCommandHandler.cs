/*
 * Loads one existing fee-schedule applicability rule by its key, overwrites its editable fields
 * from the command, and saves it. If no rule has that key, it throws NotFoundException and changes
 * nothing. Text values are trimmed, and blank optional codes are stored as null. The entity is
 * changed in memory and written only by the final save.
 */
using MeldaLix.Application.Common.Exceptions;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using MediatR;

namespace MeldaLix.Application.ApplicabilityRules.Commands.UpdateApplicabilityRule;

public class UpdateApplicabilityRuleCommandHandler : IRequestHandler<UpdateApplicabilityRuleCommand>
{
    private readonly IApplicationDbContext _context;

    public UpdateApplicabilityRuleCommandHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task Handle(UpdateApplicabilityRuleCommand request, CancellationToken cancellationToken)
    {
        // The key goes in as a one-element array, and a null result means no row matched.
        var entity = await _context.FeeScheduleApplicabilityRules.FindAsync(new object[] { request.Id }, cancellationToken);
        if (entity == null)
            throw new NotFoundException(nameof(FeeScheduleApplicabilityRule), request.Id);

        // Every field is replaced, not merged, so a command that leaves out an optional value
        // clears the stored one.
        entity.SortOrder = request.SortOrder;
        // Required text fields are trimmed but not null-checked, so a null value here throws a
        // NullReferenceException before anything is saved. The primary payer entity type is
        // optional and is stored empty when left out.
        entity.RuleSetName = request.RuleSetName.Trim();
        entity.DisplayName = request.DisplayName.Trim();
        entity.ResponsiblePayerEntityType = request.ResponsiblePayerEntityType.Trim();
        entity.ResponsiblePlanType = request.ResponsiblePlanType;
        entity.PrimaryPayerEntityType = request.PrimaryPayerEntityType?.Trim() ?? string.Empty;
        entity.PrimaryPlanType = request.PrimaryPlanType;
        entity.ProviderParticipation = request.ProviderParticipation;
        entity.PayerCategory = request.PayerCategory;
        entity.FeeScheduleApplied = request.FeeScheduleApplied;
        entity.FallbackFeeScheduleApplied = request.FallbackFeeScheduleApplied;
        entity.MerCalculationScope = request.MerCalculationScope;
        entity.IsActive = request.IsActive;
        // Blank or whitespace-only codes become null, not empty: "  " is stored as null and " TX "
        // as "TX".
        entity.State = string.IsNullOrWhiteSpace(request.State) ? null : request.State.Trim();
        entity.PlaceOfService = string.IsNullOrWhiteSpace(request.PlaceOfService) ? null : request.PlaceOfService.Trim();
        entity.PrimaryFeeScheduleId = request.PrimaryFeeScheduleId;
        entity.Modifier = string.IsNullOrWhiteSpace(request.Modifier) ? null : request.Modifier.Trim();
        entity.EffectiveStartDate = request.EffectiveStartDate;
        entity.EffectiveEndDate = request.EffectiveEndDate;
        entity.MultiplierPct = request.MultiplierPct;

        // The assignments above are persisted by this single call.
        await _context.SaveChangesAsync(cancellationToken);
    }
}

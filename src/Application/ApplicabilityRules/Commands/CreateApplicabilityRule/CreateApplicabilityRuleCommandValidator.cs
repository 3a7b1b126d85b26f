/*
 * Checks a CreateApplicabilityRuleCommand with FluentValidation before it is handled, applying
 * length limits, enum range checks and conditional requirements. The responsible payer entity type
 * drives which plan and primary-payer fields become required. Each rule runs independently, so one
 * command can report several failures at once.
 */
using FluentValidation;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.ApplicabilityRules.Commands.CreateApplicabilityRule;

public class CreateApplicabilityRuleCommandValidator
    : AbstractValidator<CreateApplicabilityRuleCommand>
{
    public CreateApplicabilityRuleCommandValidator()
    {
        // Zero is accepted, so the first rule can use sort order 0.
        RuleFor(c => c.SortOrder)
            .GreaterThanOrEqualTo(0);

        RuleFor(c => c.RuleSetName)
            .NotEmpty()
            .MaximumLength(200);

        RuleFor(c => c.DisplayName)
            .NotEmpty()
            .MaximumLength(200);

        RuleFor(c => c.ResponsiblePayerEntityType)
            .NotEmpty()
            .MaximumLength(100);

        // The payer type is compared with == against exact literals, so case or spacing
        // differences such as "insurance" do not trigger this requirement.
        RuleFor(c => c.ResponsiblePlanType)
            .NotNull()
            .When(c => c.ResponsiblePayerEntityType == "Insurance")
            .WithMessage("Responsible Plan Category is required when the responsible payer entity type is Insurance.");

        // The When guard means .Value is read only when a plan type is present.
        RuleFor(c => c.ResponsiblePlanType!.Value)
            .IsInEnum()
            .When(c => c.ResponsiblePlanType.HasValue);

        // A primary payer is required only for Attorney-responsible rules, while the length limit
        // below applies in every case.
        RuleFor(c => c.PrimaryPayerEntityType)
            .NotEmpty()
            .When(c => c.ResponsiblePayerEntityType == "Attorney")
            .WithMessage("Primary Payer Entity Type is required when the responsible payer entity type is Attorney.");

        RuleFor(c => c.PrimaryPayerEntityType)
            .MaximumLength(100);

        // Both conditions must hold, for example an Attorney responsible payer with an Insurance
        // primary payer.
        RuleFor(c => c.PrimaryPlanType)
            .NotNull()
            .When(c => c.ResponsiblePayerEntityType == "Attorney" && c.PrimaryPayerEntityType == "Insurance")
            .WithMessage("Primary Plan Type is required when the primary payer entity type is Insurance.");

        RuleFor(c => c.PrimaryPlanType!.Value)
            .IsInEnum()
            .When(c => c.PrimaryPlanType.HasValue);

        // IsInEnum rejects numbers cast to the enum that match no defined member.
        RuleFor(c => c.ProviderParticipation)
            .IsInEnum();

        RuleFor(c => c.PayerCategory)
            .IsInEnum();

        RuleFor(c => c.FeeScheduleApplied)
            .IsInEnum();

        RuleFor(c => c.MerCalculationScope)
            .IsInEnum();

        RuleFor(c => c.FallbackFeeScheduleApplied)
            .IsInEnum()
            .When(c => c.FallbackFeeScheduleApplied.HasValue);

        RuleFor(c => c.State)
            .MaximumLength(10)
            .When(c => !string.IsNullOrEmpty(c.State));

        RuleFor(c => c.PlaceOfService)
            .MaximumLength(20)
            .When(c => !string.IsNullOrEmpty(c.PlaceOfService));

        RuleFor(c => c.Modifier)
            .MaximumLength(10)
            .When(c => !string.IsNullOrEmpty(c.Modifier));

        // The dates are compared only when both are present, and equal dates pass.
        RuleFor(c => c.EffectiveEndDate)
            .GreaterThanOrEqualTo(c => c.EffectiveStartDate)
            .When(c => c.EffectiveStartDate.HasValue && c.EffectiveEndDate.HasValue);

        RuleFor(c => c.MultiplierPct)
            .GreaterThan(0)
            .When(c => c.MultiplierPct.HasValue)
            .WithMessage("MultiplierPct must be greater than 0 (e.g. 1.00 = 100%, 1.50 = 150%).");
    }
}

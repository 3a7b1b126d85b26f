/*
 * Checks an update command for an applicability rule before it is handled, field by field, with
 * FluentValidation. Some rules apply only under conditions, linking the responsible payer type to
 * the plan type and primary payer fields that must come with it. Optional values are checked only
 * when they are present.
 */
using FluentValidation;

namespace MeldaLix.Application.ApplicabilityRules.Commands.UpdateApplicabilityRule;

public class UpdateApplicabilityRuleCommandValidator : AbstractValidator<UpdateApplicabilityRuleCommand>
{
    public UpdateApplicabilityRuleCommandValidator()
    {
        RuleFor(c => c.Id).NotEmpty();
        RuleFor(c => c.SortOrder).GreaterThanOrEqualTo(0);
        RuleFor(c => c.RuleSetName).NotEmpty().MaximumLength(200);
        RuleFor(c => c.DisplayName).NotEmpty().MaximumLength(200);
        RuleFor(c => c.ResponsiblePayerEntityType).NotEmpty().MaximumLength(100);

        // The payer type checks compare exact, case-sensitive strings, so "insurance" in lower
        // case does not make the plan type required.
        RuleFor(c => c.ResponsiblePlanType)
            .NotNull()
            .When(c => c.ResponsiblePayerEntityType == "Insurance")
            .WithMessage("Responsible Plan Category is required when the responsible payer entity type is Insurance.");

        // The When guard means Value is only read when the nullable holds a value, so a null plan
        // type neither throws nor fails here.
        RuleFor(c => c.ResponsiblePlanType!.Value)
            .IsInEnum()
            .When(c => c.ResponsiblePlanType.HasValue);

        RuleFor(c => c.PrimaryPayerEntityType)
            .NotEmpty()
            .When(c => c.ResponsiblePayerEntityType == "Attorney")
            .WithMessage("Primary Payer Entity Type is required when the responsible payer entity type is Attorney.");

        // A null value passes this length check, so non-Attorney commands can leave this field
        // out.
        RuleFor(c => c.PrimaryPayerEntityType).MaximumLength(100);

        // The Attorney case needs two levels: an Attorney responsible payer with an Insurance
        // primary payer must also give a primary plan type.
        RuleFor(c => c.PrimaryPlanType)
            .NotNull()
            .When(c => c.ResponsiblePayerEntityType == "Attorney" && c.PrimaryPayerEntityType == "Insurance")
            .WithMessage("Primary Plan Type is required when the primary payer entity type is Insurance.");

        RuleFor(c => c.PrimaryPlanType!.Value)
            .IsInEnum()
            .When(c => c.PrimaryPlanType.HasValue);

        RuleFor(c => c.ProviderParticipation).IsInEnum();
        RuleFor(c => c.PayerCategory).IsInEnum();
        RuleFor(c => c.FeeScheduleApplied).IsInEnum();
        RuleFor(c => c.MerCalculationScope).IsInEnum();

        RuleFor(c => c.FallbackFeeScheduleApplied)
            .IsInEnum()
            .When(c => c.FallbackFeeScheduleApplied.HasValue);

        // Empty optional strings skip their length limits.
        RuleFor(c => c.State).MaximumLength(10).When(c => !string.IsNullOrEmpty(c.State));
        RuleFor(c => c.PlaceOfService).MaximumLength(20).When(c => !string.IsNullOrEmpty(c.PlaceOfService));
        RuleFor(c => c.Modifier).MaximumLength(10).When(c => !string.IsNullOrEmpty(c.Modifier));

        // This is only checked when both dates are given, and an end date equal to the start date
        // is allowed.
        RuleFor(c => c.EffectiveEndDate).GreaterThanOrEqualTo(c => c.EffectiveStartDate)
            .When(c => c.EffectiveStartDate.HasValue && c.EffectiveEndDate.HasValue);

        // A null value skips this check, while zero or a negative value fails.
        RuleFor(c => c.MultiplierPct)
            .GreaterThan(0m)
            .WithMessage("MultiplierPct must be greater than 0 (e.g. 1.00 = 100%, 1.50 = 150%).")
            .When(c => c.MultiplierPct.HasValue);
    }
}

namespace MeldaLix.Domain.Enums;

/// <summary>
/// The steps of the AR analysis pipeline, in the order the processing status shows them.
/// </summary>
public enum ArAnalysisPipelineStage
{
    ValidationResults = 0,
    PmSourceReports = 1,
    ClaimMatching = 2,
    ClaimIntegrity = 3,
    PayerValidation = 4,
    PlanValidation = 5,
    ProviderParticipationValidation = 6,
    FacilityParticipationValidation = 7,
    ClaimCategorization = 8,
    ValueCalculation = 9,
    Underpayment = 10,
    ContingencyRecovery = 11,
    PricingProfilePicker = 12,
    ManualOcrCategorization = 13
}

namespace MeldaLix.Domain.Enums;

/// <summary>
/// What a file named in a session event is.
/// </summary>
public enum ArSessionFileKind
{
    SourceUpload = 0,
    InputIntake = 1,
    PmSourceReport = 2,
    ClaimIntegrityConflicts = 3,
    PayerNotFound = 4,
    PayerNotFoundExclude = 5,
    PlanNotFound = 6,
    PlanNotFoundExclude = 7,
    RenderingProvPartNotFound = 8,
    FacilityParticipationNotFound = 9,
    CustomFeeSchedule = 10
}

namespace MeldaLix.Domain.Enums;

/// <summary>
/// State of one pipeline step of a session.
/// </summary>
public enum ArValidationStepStatus
{
    NotStarted = 0,
    NextUp = 1,
    InProgress = 2,
    Passed = 3,
    Warning = 4,
    CompletedWithErrors = 5,
    Completed = 6,
    Failed = 7,
    AwaitingInput = 8,
    AwaitingFsModeSelection = 9,
    AwaitingCustomFs = 10,
    AwaitingMedicarePercentage = 11,
    WaitingForApproval = 12
}

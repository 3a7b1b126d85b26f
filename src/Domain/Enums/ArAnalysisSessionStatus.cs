namespace MeldaLix.Domain.Enums;

/// <summary>
/// Steps of an AR analysis session in processing order; the status lookup lists them in this order.
/// </summary>
public enum ArAnalysisSessionStatus
{
    Draft = 0,
    IntakeUploaded = 1,
    ValidationInProgress = 2,
    ValidationCompleted = 3,
    ValidationFailed = 4,
    PmUploaded = 5,
    Processing = 6,
    ConflictResolution = 7,
    EnrichmentPending = 8,
    EnrichmentCompleted = 9,
    Completed = 10,
    Failed = 11
}

namespace MeldaLix.Domain.Enums;

/// <summary>
/// Kinds of rows in a session's history.
/// </summary>
public enum ArSessionEventType
{
    SessionCreated = 0,
    FileUpload = 1,
    FileArtifactGenerated = 2,
    PipelineStarted = 3,
    PipelineResumed = 4,
    PipelineFailed = 5,
    StageAcknowledged = 6,
    Skip = 7,
    InputsSubmitted = 8,
    PmFileStored = 9,
    RenderingProvPartNotFoundFileUploaded = 10,
    CustomFeeScheduleUploaded = 11,
    RecoveryServiceEstimated = 12
}

namespace MeldaLix.Domain.Enums;

/// <summary>
/// Kinds of rows in a session's history.
/// </summary>
public enum ArSessionEventType
{
    SessionCreated = 0,
    FileUpload = 1,
    FileArtifactGenerated = 2
}

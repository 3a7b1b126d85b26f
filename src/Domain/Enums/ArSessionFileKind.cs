namespace MeldaLix.Domain.Enums;

/// <summary>
/// What a file named in a session event is.
/// </summary>
public enum ArSessionFileKind
{
    SourceUpload = 0,
    InputIntake = 1
}

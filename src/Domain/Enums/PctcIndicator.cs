namespace MeldaLix.Domain.Enums;

/// <summary>
/// The CMS professional/technical component indicator of a procedure code, numbered as CMS
/// publishes it (0 to 9).
/// </summary>
public enum PctcIndicator
{
    PhysicianService = 0,
    DiagnosticTest = 1,
    ProfessionalComponentOnly = 2,
    TechnicalComponentOnly = 3,
    GlobalTestOnly = 4,
    IncidentTo = 5,
    LaboratoryPhysicianInterpretation = 6,
    PhysicalTherapy = 7,
    PhysicianInterpretation = 8,
    NotApplicable = 9
}

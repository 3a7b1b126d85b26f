/*
 * Kinds of entity numbered 1 to 10, with Other as the last value.
 */
namespace MeldaLix.Domain.Enums;

public enum EntityType
{
    MedicalPractice = 1,
    Hospital = 2,
    AmbulatorySurgeryCenter = 3,
    ImagingCenter = 4,
    Laboratory = 5,
    UrgentCareCenter = 6,
    DmeSupplier = 7,
    StateLicensedFacility = 8,
    Mso = 9,
    Other = 10
}

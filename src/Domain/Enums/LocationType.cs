/*
 * What a location is: a medical office or a pay-to address.
 */
namespace MeldaLix.Domain.Enums;

public enum LocationType
{
    MedicalOffice = 1,
    PayToAddress = 2
}

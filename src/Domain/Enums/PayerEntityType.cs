/*
 * Kind of payer; same names and values as ApplicabilityPayerCategory.
 */
namespace MeldaLix.Domain.Enums;

public enum PayerEntityType
{
    Insurance = 1,
    Attorney = 2,
    Employer = 3,
    Other = 4
}

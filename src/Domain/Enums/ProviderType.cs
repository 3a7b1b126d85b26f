/*
 * Physician or non-physician practitioner; ProviderCredentialInfo derives it from the credential.
 */
namespace MeldaLix.Domain.Enums;

public enum ProviderType
{
    Physician = 1,
    NonPhysicianPractitioner = 2
}

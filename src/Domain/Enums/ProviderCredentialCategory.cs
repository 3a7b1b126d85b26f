/*
 * Broad credential group; ProviderCredentialInfo assigns one to each credential.
 */
namespace MeldaLix.Domain.Enums;

public enum ProviderCredentialCategory
{
    Physician = 1,
    AdvancedPractice = 2,
    Therapy = 3,
    BehavioralHealth = 4,
    Other = 5
}

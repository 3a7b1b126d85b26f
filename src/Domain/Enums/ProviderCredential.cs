/*
 * Provider credentials numbered 1 to 18; ProviderCredentialInfo has an entry for every one of
 * them.
 */
namespace MeldaLix.Domain.Enums;

public enum ProviderCredential
{
    MD = 1,
    DO = 2,
    DPM = 3,
    DC = 4,
    OD = 5,
    NP = 6,
    PA = 7,
    CNS = 8,
    CRNA = 9,
    CNM = 10,
    PT = 11,
    OT = 12,
    SLP = 13,
    Psychologist = 14,
    LCSW = 15,
    RD = 16,
    Audiologist = 17,
    Other = 18
}

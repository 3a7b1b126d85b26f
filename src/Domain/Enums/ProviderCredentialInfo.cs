/*
 * A fixed table keyed by ProviderCredential, read through four accessors that each return one part
 * of the same entry. Nothing here changes at run time, so the answers for a given credential never
 * vary. A credential with a Locked rule always carries its specialty, while Required and Optional
 * credentials carry none.
 */
namespace MeldaLix.Domain.Enums;

/// <summary>
/// What each credential implies: the provider type, its category, how the primary specialty is
/// chosen and, where the credential fixes it, that specialty.
/// </summary>
public static class ProviderCredentialInfo
{
    /// <summary>
    /// All 18 ProviderCredential members have an entry, so any defined value is found; an integer
    /// cast to the enum with no entry makes the indexer throw KeyNotFoundException. MD, DO, DPM, DC
    /// and OD are Physician and the rest NonPhysicianPractitioner. MD and DO are Required and Other
    /// is Optional, and these three hold a null specialty; every other credential is Locked to the
    /// specialty given beside it.
    /// </summary>
    private static readonly Dictionary<ProviderCredential, (ProviderType Type, ProviderCredentialCategory Category, SpecialtyRule Rule, Specialty? Specialty)> Info = new()
    {
        [ProviderCredential.MD] = (ProviderType.Physician, ProviderCredentialCategory.Physician, SpecialtyRule.Required, null),
        [ProviderCredential.DO] = (ProviderType.Physician, ProviderCredentialCategory.Physician, SpecialtyRule.Required, null),
        [ProviderCredential.DPM] = (ProviderType.Physician, ProviderCredentialCategory.Physician, SpecialtyRule.Locked, Enums.Specialty.Podiatry),
        [ProviderCredential.DC] = (ProviderType.Physician, ProviderCredentialCategory.Physician, SpecialtyRule.Locked, Enums.Specialty.Chiropractic),
        [ProviderCredential.OD] = (ProviderType.Physician, ProviderCredentialCategory.Physician, SpecialtyRule.Locked, Enums.Specialty.Optometry),
        [ProviderCredential.NP] = (ProviderType.NonPhysicianPractitioner, ProviderCredentialCategory.AdvancedPractice, SpecialtyRule.Locked, Enums.Specialty.NursePractitioner),
        [ProviderCredential.PA] = (ProviderType.NonPhysicianPractitioner, ProviderCredentialCategory.AdvancedPractice, SpecialtyRule.Locked, Enums.Specialty.PhysicianAssistant),
        [ProviderCredential.CNS] = (ProviderType.NonPhysicianPractitioner, ProviderCredentialCategory.AdvancedPractice, SpecialtyRule.Locked, Enums.Specialty.ClinicalNurseSpecialist),
        [ProviderCredential.CRNA] = (ProviderType.NonPhysicianPractitioner, ProviderCredentialCategory.AdvancedPractice, SpecialtyRule.Locked, Enums.Specialty.CertifiedRegisteredNurseAnesthetist),
        [ProviderCredential.CNM] = (ProviderType.NonPhysicianPractitioner, ProviderCredentialCategory.AdvancedPractice, SpecialtyRule.Locked, Enums.Specialty.CertifiedNurseMidwife),
        [ProviderCredential.PT] = (ProviderType.NonPhysicianPractitioner, ProviderCredentialCategory.Therapy, SpecialtyRule.Locked, Enums.Specialty.PhysicalTherapy),
        [ProviderCredential.OT] = (ProviderType.NonPhysicianPractitioner, ProviderCredentialCategory.Therapy, SpecialtyRule.Locked, Enums.Specialty.OccupationalTherapy),
        [ProviderCredential.SLP] = (ProviderType.NonPhysicianPractitioner, ProviderCredentialCategory.Therapy, SpecialtyRule.Locked, Enums.Specialty.SpeechLanguagePathology),
        [ProviderCredential.Psychologist] = (ProviderType.NonPhysicianPractitioner, ProviderCredentialCategory.BehavioralHealth, SpecialtyRule.Locked, Enums.Specialty.ClinicalPsychology),
        [ProviderCredential.LCSW] = (ProviderType.NonPhysicianPractitioner, ProviderCredentialCategory.BehavioralHealth, SpecialtyRule.Locked, Enums.Specialty.ClinicalSocialWork),
        [ProviderCredential.RD] = (ProviderType.NonPhysicianPractitioner, ProviderCredentialCategory.Other, SpecialtyRule.Locked, Enums.Specialty.RegisteredDietitian),
        [ProviderCredential.Audiologist] = (ProviderType.NonPhysicianPractitioner, ProviderCredentialCategory.Other, SpecialtyRule.Locked, Enums.Specialty.Audiology),
        [ProviderCredential.Other] = (ProviderType.NonPhysicianPractitioner, ProviderCredentialCategory.Other, SpecialtyRule.Optional, null),
    };

    /// <summary>
    /// Example: DPM gives Physician, while NP gives NonPhysicianPractitioner.
    /// </summary>
    public static ProviderType GetProviderType(ProviderCredential credential) => Info[credential].Type;

    /// <summary>
    /// Example: PT, OT and SLP give Therapy; RD, Audiologist and Other give Other.
    /// </summary>
    public static ProviderCredentialCategory Category(ProviderCredential credential) => Info[credential].Category;

    /// <summary>
    /// Locked means DefaultSpecialty holds the specialty; Required and Optional leave it to be
    /// chosen.
    /// </summary>
    public static SpecialtyRule Rule(ProviderCredential credential) => Info[credential].Rule;

    /// <summary>
    /// Null for MD, DO and Other; for example, DC gives Chiropractic and NP gives
    /// NursePractitioner.
    /// </summary>
    public static Specialty? DefaultSpecialty(ProviderCredential credential) => Info[credential].Specialty;
}

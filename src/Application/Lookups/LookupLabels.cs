/*
 * Three fixed maps from provider enum members to the text the drop-downs show. The stored value
 * stays the enum, while the label can differ from the member name; for example, Psychologist shows
 * "PhD/PsyD - Clinical Psychologist". Lookups index these maps directly, so each enum member needs
 * an entry. GetSpecialtiesLookupQueryHandler reads a label for every Specialty when its static
 * list is first built.
 */
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.Lookups;

/// <summary>
/// Display text of the provider credential, credential category and specialty drop-downs.
/// </summary>
public static class LookupLabels
{
    /// <summary>
    /// Indexer-style initializers overwrite a repeated key instead of throwing, so a duplicated
    /// line would silently keep the later text. Each label leads with an abbreviation that need not
    /// match the member name; for example, Audiologist maps to "AuD - Audiologist".
    /// </summary>
    public static readonly IReadOnlyDictionary<ProviderCredential, string> Credentials = new Dictionary<ProviderCredential, string>
    {
        [ProviderCredential.MD] = "MD - Doctor of Medicine",
        [ProviderCredential.DO] = "DO - Doctor of Osteopathic Medicine",
        [ProviderCredential.DPM] = "DPM - Doctor of Podiatric Medicine",
        [ProviderCredential.DC] = "DC - Doctor of Chiropractic",
        [ProviderCredential.OD] = "OD - Doctor of Optometry",
        [ProviderCredential.NP] = "NP - Nurse Practitioner",
        [ProviderCredential.PA] = "PA - Physician Assistant",
        [ProviderCredential.CNS] = "CNS - Clinical Nurse Specialist",
        [ProviderCredential.CRNA] = "CRNA - Certified Registered Nurse Anesthetist",
        [ProviderCredential.CNM] = "CNM - Certified Nurse Midwife",
        [ProviderCredential.PT] = "PT - Physical Therapist",
        [ProviderCredential.OT] = "OT - Occupational Therapist",
        [ProviderCredential.SLP] = "SLP - Speech-Language Pathologist",
        [ProviderCredential.Psychologist] = "PhD/PsyD - Clinical Psychologist",
        [ProviderCredential.LCSW] = "LCSW - Licensed Clinical Social Worker",
        [ProviderCredential.RD] = "RD - Registered Dietitian",
        [ProviderCredential.Audiologist] = "AuD - Audiologist",
        [ProviderCredential.Other] = "Other"
    };

    /// <summary>
    /// Reading a member that is absent from this map through the indexer throws
    /// KeyNotFoundException. A new ProviderCredentialCategory member therefore needs a label here
    /// before it is looked up, and TryGetValue avoids the throw where a missing label is
    /// acceptable.
    /// </summary>
    public static readonly IReadOnlyDictionary<ProviderCredentialCategory, string> Categories = new Dictionary<ProviderCredentialCategory, string>
    {
        [ProviderCredentialCategory.Physician] = "Physician",
        [ProviderCredentialCategory.AdvancedPractice] = "Advanced Practice Provider",
        [ProviderCredentialCategory.Therapy] = "Therapist",
        [ProviderCredentialCategory.BehavioralHealth] = "Behavioral Health",
        [ProviderCredentialCategory.Other] = "Other Practitioner"
    };

    /// <summary>
    /// GetSpecialtiesLookupQueryHandler indexes this map for every Specialty value in its static
    /// initializer, so one member without an entry makes that handler's type fail to initialize on
    /// first use. Its drop-down follows enum order, not the order of these lines, because
    /// dictionary enumeration order is not guaranteed.
    /// </summary>
    public static readonly IReadOnlyDictionary<Specialty, string> Specialties = new Dictionary<Specialty, string>
    {
        [Specialty.GeneralPractice] = "General Practice",
        [Specialty.GeneralSurgery] = "General Surgery",
        [Specialty.AllergyImmunology] = "Allergy/Immunology",
        [Specialty.Otolaryngology] = "Otolaryngology",
        [Specialty.Anesthesiology] = "Anesthesiology",
        [Specialty.Cardiology] = "Cardiology",
        [Specialty.Dermatology] = "Dermatology",
        [Specialty.FamilyPractice] = "Family Practice",
        [Specialty.Gastroenterology] = "Gastroenterology",
        [Specialty.InternalMedicine] = "Internal Medicine",
        [Specialty.Neurology] = "Neurology",
        [Specialty.Neurosurgery] = "Neurosurgery",
        [Specialty.SpeechLanguagePathology] = "Speech Language Pathology",
        [Specialty.ObstetricsGynecology] = "Obstetrics/Gynecology",
        [Specialty.Ophthalmology] = "Ophthalmology",
        [Specialty.OrthopedicSurgery] = "Orthopedic Surgery",
        [Specialty.Pathology] = "Pathology",
        [Specialty.PlasticSurgery] = "Plastic and Reconstructive Surgery",
        [Specialty.PhysicalMedicineRehabilitation] = "Physical Medicine and Rehabilitation",
        [Specialty.Psychiatry] = "Psychiatry",
        [Specialty.PulmonaryDisease] = "Pulmonary Disease",
        [Specialty.DiagnosticRadiology] = "Diagnostic Radiology",
        [Specialty.Urology] = "Urology",
        [Specialty.Chiropractic] = "Chiropractic",
        [Specialty.Pediatrics] = "Pediatric Medicine",
        [Specialty.Nephrology] = "Nephrology",
        [Specialty.Optometry] = "Optometry",
        [Specialty.CertifiedNurseMidwife] = "Certified Nurse Midwife",
        [Specialty.CertifiedRegisteredNurseAnesthetist] = "Certified Registered Nurse Anesthetist",
        [Specialty.InfectiousDisease] = "Infectious Disease",
        [Specialty.Endocrinology] = "Endocrinology",
        [Specialty.Podiatry] = "Podiatry",
        [Specialty.NursePractitioner] = "Nurse Practitioner",
        [Specialty.Audiology] = "Audiology",
        [Specialty.PhysicalTherapy] = "Physical Therapy",
        [Specialty.Rheumatology] = "Rheumatology",
        [Specialty.OccupationalTherapy] = "Occupational Therapy",
        [Specialty.ClinicalPsychology] = "Clinical Psychology",
        [Specialty.RegisteredDietitian] = "Registered Dietitian/Nutrition Professional",
        [Specialty.PainManagement] = "Pain Management",
        [Specialty.ClinicalSocialWork] = "Clinical Social Work",
        [Specialty.HematologyOncology] = "Hematology/Oncology",
        [Specialty.ClinicalNurseSpecialist] = "Clinical Nurse Specialist",
        [Specialty.EmergencyMedicine] = "Emergency Medicine",
        [Specialty.PhysicianAssistant] = "Physician Assistant"
    };
}

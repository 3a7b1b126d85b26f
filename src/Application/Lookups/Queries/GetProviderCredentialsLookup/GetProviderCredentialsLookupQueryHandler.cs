/*
 * Answers the provider-credential lookup query with one DTO per ProviderCredential member, built
 * once by combining ProviderCredentialInfo's type, category, rule and default specialty with
 * display labels from LookupLabels; the handler returns that cached list.
 */
using MeldaLix.Domain.Enums;
using MediatR;
using System.Collections.Generic;

namespace MeldaLix.Application.Lookups.Queries.GetProviderCredentialsLookup;

public class GetProviderCredentialsLookupQueryHandler : IRequestHandler<GetProviderCredentialsLookupQuery, List<ProviderCredentialLookupDto>>
{
    /// <summary>
    /// Builds every ProviderCredential value once, when the class is first used; a LookupLabels
    /// dictionary without a needed key throws here.
    /// </summary>
    private static readonly List<ProviderCredentialLookupDto> Credentials =
        System.Enum.GetValues<ProviderCredential>().Select(Build).ToList();

    private static ProviderCredentialLookupDto Build(ProviderCredential c)
    {
        var providerType = ProviderCredentialInfo.GetProviderType(c);
        var category = ProviderCredentialInfo.Category(c);
        var rule = ProviderCredentialInfo.Rule(c);
        var specialty = ProviderCredentialInfo.DefaultSpecialty(c);

        // Both default-specialty fields are null when a credential has none, and any non-Physician
        // type is labeled Non-Physician Practitioner.
        return new ProviderCredentialLookupDto(
Value: ((int)c).ToString(),
            Label: LookupLabels.Credentials[c],
            ProviderType: (int)providerType,
            ProviderTypeLabel: providerType == ProviderType.Physician ? "Physician" : "Non-Physician Practitioner",
            Category: (int)category,
            CategoryLabel: LookupLabels.Categories[category],
            SpecialtyRule: rule.ToString(),
            DefaultSpecialtyValue: specialty.HasValue ? ((int)specialty.Value).ToString() : null,
            DefaultSpecialtyLabel: specialty.HasValue ? LookupLabels.Specialties[specialty.Value] : null);
    }

    /// <summary>
    /// Returns the same shared list instance on each call.
    /// </summary>
    public Task<List<ProviderCredentialLookupDto>> Handle(GetProviderCredentialsLookupQuery request, CancellationToken cancellationToken)
        => Task.FromResult(Credentials);
}

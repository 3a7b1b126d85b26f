using MediatR;

namespace MeldaLix.Application.Lookups.Queries.GetProviderCredentialsLookup;

/// <summary>
/// Single row of the credential lookup with 9 fields:
/// Value, Label, ProviderType, ProviderTypeLabel, Category, CategoryLabel,
/// SpecialtyRule, DefaultSpecialtyValue, DefaultSpecialtyLabel.
/// </summary>
public record ProviderCredentialLookupDto(
    string Value,
    string Label,
    int ProviderType,
    string ProviderTypeLabel,
    int Category,
    string CategoryLabel,
    string SpecialtyRule,
    string? DefaultSpecialtyValue,
    string? DefaultSpecialtyLabel);

/// <summary>
/// Full credential catalog used by credential-add cascade dropdowns. Parameterless.
/// </summary>
public record GetProviderCredentialsLookupQuery()
    : IRequest<List<ProviderCredentialLookupDto>>;

using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.Common.Interfaces;

/// <summary>
/// The category of each line, in input order, and of the claim: the lines' one category, or Mixed.
/// </summary>
public record ArClaimNoPayDenialResult(
    NoPayDenialCategory ClaimCategory,
    IReadOnlyList<NoPayDenialCategory> LineCategories);

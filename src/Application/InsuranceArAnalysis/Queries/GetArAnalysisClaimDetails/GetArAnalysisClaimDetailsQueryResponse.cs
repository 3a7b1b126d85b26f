/*
 * Immutable records that carry a paged claim-detail result and the amounts for a single claim
 * line.
 */
using System.Collections.Generic;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.InsuranceArAnalysis.Queries.GetArAnalysisClaimDetails;

/// <summary>
/// Items holds the entries for one page, and the three integers describe where that page sits in
/// the full result.
/// </summary>
public record ArAnalysisClaimDetailsResponse(
    IReadOnlyList<ArAnalysisClaimDetailDto> Items,
    int TotalCount,
    int PageNumber,
    int TotalPages
);

/// <summary>
/// Allowed, adjustment and both Oon amounts are nullable, so an absent value stays distinct from
/// zero, while every other amount always holds a number.
/// </summary>
public record ArAnalysisClaimLineDetailDto(
    string CptHcpcs,
    string Modifiers,
    decimal Units,
    decimal BilledAmount,
    decimal PaidAmount,
    decimal? AllowedAmount,
    decimal? AdjustmentAmount,
    decimal CptMerFs,
    decimal CptMerAllowed,
    decimal? CptMerOonAdjusted,
    decimal CptUnderpaymentFs,
    decimal CptUnderpaymentAllowed,
    decimal? CptUnderpaymentOon,
    NoPayDenialCategory NoPayDenialCategory
);

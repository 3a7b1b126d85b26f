/*
 * Claim count, underpayment total and portfolio share for one priority tier.
 */
namespace MeldaLix.Application.Common.Models;

public record UnderpaymentByPriorityDto(
    string PriorityTier,
    int ClaimCount,
    decimal UnderpaymentAmount,
    decimal PctOfPortfolio);

/*
 * Immutable positional record holding four integer counts, one per fee schedule category.
 */
namespace MeldaLix.Application.FeeSchedules.Queries.GetFeeScheduleCategoryCounts;

public record FeeScheduleCategoryCountsDto(
    int Medicare,
    int Ucr,
    int Mva,
    int Wc);

/*
 * Bundles the option lists for fee schedule lookups: four enum-style sets as lookup items, states
 * as plain strings and years as integers.
 */
using MeldaLix.Application.Common.Models;

namespace MeldaLix.Application.FeeSchedules.Queries.GetFeeScheduleLookups;

public record FeeScheduleLookupsDto(
    IReadOnlyList<LookupItemDto> Categories,
    IReadOnlyList<string> States,
    IReadOnlyList<LookupItemDto> GeoTypes,
    IReadOnlyList<LookupItemDto> BillingTypes,
    IReadOnlyList<int> Years,
    IReadOnlyList<LookupItemDto> CalculationModels);

/*
 * The read shape of one fee tier; unlike the command input, it has an Id, which may be null.
 */
using System;

namespace MeldaLix.Application.RecoveryServiceFeeTiers.Queries.GetRecoveryServiceFeeTiers;

public record RecoveryServiceFeeTierDto(
    Guid? Id,
    string Label,
    int FromMonths,
    int? ToMonths,
    decimal FeePct,
    int SortOrder);

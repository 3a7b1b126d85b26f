/*
 * Maximum and adjusted recovery amounts, with the collection ratio percentage.
 */
namespace MeldaLix.Application.Common.Models;

public record RecoveryProjectionSummaryDto(
    decimal MaxRecoveryAmount,
    decimal AdjustedRecoveryAmount,
    decimal CollectionRatioPct);

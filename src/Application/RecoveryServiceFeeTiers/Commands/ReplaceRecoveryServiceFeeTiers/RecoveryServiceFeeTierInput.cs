/*
 * Carries one fee tier as supplied to the replace command; unlike the read DTO, it has no Id.
 */
namespace MeldaLix.Application.RecoveryServiceFeeTiers.Commands.ReplaceRecoveryServiceFeeTiers;

public record RecoveryServiceFeeTierInput(
    string Label,
    int FromMonths,
    int? ToMonths,
    decimal FeePct,
    int SortOrder);

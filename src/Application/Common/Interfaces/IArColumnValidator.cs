using System.Collections.Generic;

namespace MeldaLix.Application.Common.Interfaces;

/// <summary>
/// Outcome of validating an uploaded AR intake file: column-level and row-level errors and counts.
/// </summary>
public record ArIntakeValidationResult(
    bool Success,
    int TotalRows,
    int ColumnValidatedCount,
    IReadOnlyList<ArValidationError> ColumnErrors,
    int RowValidatedCount,
    IReadOnlyList<ArValidationError> RowErrors,
    int? RowsAnalyzed = null,
    int? RowsFlagged = null,
    int? RowsCorrected = null,
    int? RowsFinalized = null,
    string? ClientEntityName = null);

/// <summary>
/// One error found in an intake file, shared by both ColumnErrors and RowErrors lists, so RowIndex
/// and ColumnName are nullable; InvalidValue defaults to null when omitted.
/// </summary>
public record ArValidationError(
    int? RowIndex,
    string? ColumnName,
    string Message,
    string? InvalidValue = null);

/// <summary>
/// Row-level merge/CPT input. AllowedAmount is the payer's allowed amount, left null for a line
/// that was not paid or was denied.
/// </summary>
public record ArMerCptLineInput(
    string CptHcpcs,
    string? Modifiers,
    decimal Units,
    decimal BilledAmount,
    decimal PaidAmount,
    decimal? AllowedAmount = null);

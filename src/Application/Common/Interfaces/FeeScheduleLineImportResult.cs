/*
 * A record reports an import outcome: success, rows imported, and errors.
 */
namespace MeldaLix.Application.Common.Interfaces;

public record FeeScheduleLineImportResult(
    bool Success,
    int RowsImported,
    IReadOnlyList<string> Errors);

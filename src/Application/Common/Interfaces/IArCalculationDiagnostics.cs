using MeldaLix.Domain.Entities;

namespace MeldaLix.Application.Common.Interfaces;

/// <summary>
/// Scoped collector for opt-in per-session AR pipeline diagnostics.
/// Callers buffer entries as stages run and flush once at the end of a pipeline run (and once per
/// private MER pass). A no-op implementation is registered when <see cref="MeldaLix.Application.InsuranceArAnalysis.ArDiagnosticsOptions.Enabled"/>
/// is <c>false</c>, so code can call unconditionally.
/// </summary>
public interface IArCalculationDiagnostics
{
    /// <summary>Marks the session scope and clears any previously buffered entries.</summary>
    void BeginSession(Guid sessionId, Guid organizationId);

    /// <summary>Buffers one diagnostic row. Cheap; no DB I/O, no allocation on the no-op implementation.</summary>
    void Record(ArDiagnosticEntry entry);

    /// <summary>
    /// Persists all buffered rows in one <c>SaveChangesAsync</c>, then clears the buffer.
    /// Intended for use with an isolated scope (own <c>DbContext</c>) so diagnostics never ride on the
    /// pipeline's transaction and cannot fail the run.
    /// </summary>
    Task FlushAsync(CancellationToken cancellationToken);

    /// <summary>Number of buffered, not-yet-flushed entries. Useful for tests/verification.</summary>
    int PendingCount { get; }
}

using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;

namespace MeldaLix.Infrastructure.ArAnalysis;

/// <summary>Stands for the diagnostics while they are disabled: keeps and writes nothing.</summary>
public class NoOpArCalculationDiagnostics : IArCalculationDiagnostics
{
    public int PendingCount => 0;

    public void BeginSession(Guid sessionId, Guid organizationId)
    {
    }

    public void Record(ArDiagnosticEntry entry)
    {
    }

    public Task FlushAsync(CancellationToken cancellationToken) => Task.CompletedTask;
}

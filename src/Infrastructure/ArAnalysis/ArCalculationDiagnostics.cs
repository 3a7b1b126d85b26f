using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using MeldaLix.Infrastructure.Data;
using Microsoft.Extensions.DependencyInjection;

namespace MeldaLix.Infrastructure.ArAnalysis;

/// <summary>
/// Buffers the entries of the session begun last, stamped with its ids, and writes them through a
/// context of its own so they never ride on the pipeline's changes.
/// </summary>
public class ArCalculationDiagnostics : IArCalculationDiagnostics
{
    private readonly IServiceScopeFactory _scopeFactory;
    private readonly List<ArDiagnosticEntry> _entries = new();
    private Guid _sessionId;
    private Guid _organizationId;

    public ArCalculationDiagnostics(IServiceScopeFactory scopeFactory)
    {
        _scopeFactory = scopeFactory;
    }

    public int PendingCount => _entries.Count;

    public void BeginSession(Guid sessionId, Guid organizationId)
    {
        _sessionId = sessionId;
        _organizationId = organizationId;
        _entries.Clear();
    }

    public void Record(ArDiagnosticEntry entry)
    {
        entry.SessionId = _sessionId;
        entry.OrganizationId = _organizationId;
        entry.Sequence = _entries.Count;
        _entries.Add(entry);
    }

    public async Task FlushAsync(CancellationToken cancellationToken)
    {
        if (_entries.Count == 0)
            return;
        using var scope = _scopeFactory.CreateScope();
        var context = scope.ServiceProvider.GetRequiredService<ApplicationDbContext>();
        context.ArDiagnosticEntries.AddRange(_entries);
        await context.SaveChangesAsync(cancellationToken);
        _entries.Clear();
    }
}

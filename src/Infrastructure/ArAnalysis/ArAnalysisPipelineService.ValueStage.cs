using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Entities;

namespace MeldaLix.Infrastructure.ArAnalysis;

public partial class ArAnalysisPipelineService
{
    /// <summary>
    /// Stand-in: the value stage's calculation (fee schedules, MER, underpayment and the rest) is
    /// issue 11's, which replaces this file.
    /// </summary>
    private Task RunValueStageAsync(ARAnalysisSession session, IReadOnlyList<ArIntakeRowDto> rows, CancellationToken cancellationToken)
        => Task.CompletedTask;
}

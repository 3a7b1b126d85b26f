using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Entities;
using Microsoft.Extensions.DependencyInjection;

namespace MeldaLix.Infrastructure.ArAnalysis;

public partial class ArAnalysisPipelineService
{
    /// <summary>
    /// The value stage on the claims left after the validation stages: expected reimbursement,
    /// underpayment, priority and contingency fee per claim, or the wait for a fee schedule choice
    /// (see <see cref="ArValueStage"/>).
    /// </summary>
    private Task RunValueStageAsync(ARAnalysisSession session, IReadOnlyList<ArIntakeRowDto> rows, CancellationToken cancellationToken)
        => _serviceProvider.GetRequiredService<ArValueStage>().RunAsync(session, rows, cancellationToken);
}

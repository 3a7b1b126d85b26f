using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Infrastructure.ArAnalysis;

/// <summary>
/// Categorizes a claim from its first intake line.
/// </summary>
public class ArClaimCategorizer
{
    // MERGE-TODO: payer, plan and participation lookups once they are in.
    public Task<ArClaimCategory> CategorizeAsync(ArIntakeRowDto row, DateTime? serviceDate, CancellationToken cancellationToken)
        => Task.FromResult(new ArClaimCategory(nameof(PayerEntityTypeName.Insurance), null, null, false, false, 1m));

    private enum PayerEntityTypeName { Insurance }
}

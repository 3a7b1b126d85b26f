using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Infrastructure.ArAnalysis;

/// <summary>
/// A line with a payment is Finalized, or PartiallyPaid while an insurance balance stays open. A
/// line with none was denied to the patient (DeniedPR) when it carries patient responsibility,
/// written off (DeniedWriteOff) when it carries an insurance write-off, adjusted off
/// (DeniedAdjustedOff) when it carries an adjustment, and is otherwise Unpaid. The claim takes its
/// lines' category when they share one, else Mixed.
/// </summary>
public class ArNoPayDenialService : IArNoPayDenialService
{
    public ArClaimNoPayDenialResult ComputeForClaim(IReadOnlyList<ArCptLineNoPayDenialInput> cptLines)
    {
        var lines = cptLines.Select(Categorize).ToList();
        var claim = lines.Distinct().Count() switch
        {
            0 => NoPayDenialCategory.None,
            1 => lines[0],
            _ => NoPayDenialCategory.Mixed
        };
        return new ArClaimNoPayDenialResult(claim, lines);
    }

    /// <summary>Whether a line of the category went without payment.</summary>
    public static bool IsNoPayOrDenied(NoPayDenialCategory category) => category is NoPayDenialCategory.Unpaid
        or NoPayDenialCategory.DeniedAdjustedOff or NoPayDenialCategory.DeniedPR or NoPayDenialCategory.DeniedWriteOff;

    private static NoPayDenialCategory Categorize(ArCptLineNoPayDenialInput line)
    {
        if (line.PaidAmount > 0m)
            return line.InsuranceBalanceAmount > 0m ? NoPayDenialCategory.PartiallyPaid : NoPayDenialCategory.Finalized;
        if (line.PatientResponsibility > 0m)
            return NoPayDenialCategory.DeniedPR;
        if (line.InsuranceWriteOff > 0m)
            return NoPayDenialCategory.DeniedWriteOff;
        if (line.AdjustmentAmount > 0m)
            return NoPayDenialCategory.DeniedAdjustedOff;
        return NoPayDenialCategory.Unpaid;
    }
}

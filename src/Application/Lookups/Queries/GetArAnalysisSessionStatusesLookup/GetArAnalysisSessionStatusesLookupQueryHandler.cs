/*
 * Answers the analysis-session status lookup request through MediatR with a fixed list of
 * value/label pairs. Each value is the enum member's integer written as a string, and each label
 * is display text. The list is built once per process and returned without any database access.
 */
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Enums;
using MediatR;

namespace MeldaLix.Application.Lookups.Queries.GetArAnalysisSessionStatusesLookup;

public class GetArAnalysisSessionStatusesLookupQueryHandler : IRequestHandler<GetArAnalysisSessionStatusesLookupQuery, List<ValueLabelDto>>
{
    /// <summary>
    /// Values come from the enum's numeric backing, so renumbering an ArAnalysisSessionStatus
    /// member changes what clients receive: a member backed by 3 is sent as "3". Entry order here
    /// is the order clients see.
    /// </summary>
    private static readonly List<ValueLabelDto> Statuses =
    [
        new(((int)ArAnalysisSessionStatus.Draft).ToString(), "Draft"),
        new(((int)ArAnalysisSessionStatus.IntakeUploaded).ToString(), "Intake Uploaded"),
        new(((int)ArAnalysisSessionStatus.ValidationInProgress).ToString(), "Validation In Progress"),
        new(((int)ArAnalysisSessionStatus.ValidationCompleted).ToString(), "Validation Completed"),
        new(((int)ArAnalysisSessionStatus.ValidationFailed).ToString(), "Validation Failed"),
        new(((int)ArAnalysisSessionStatus.PmUploaded).ToString(), "PM Uploaded"),
        new(((int)ArAnalysisSessionStatus.Processing).ToString(), "Processing"),
        new(((int)ArAnalysisSessionStatus.ConflictResolution).ToString(), "Conflict Resolution"),
        new(((int)ArAnalysisSessionStatus.EnrichmentPending).ToString(), "Enrichment Pending"),
        new(((int)ArAnalysisSessionStatus.EnrichmentCompleted).ToString(), "Enrichment Completed"),
        new(((int)ArAnalysisSessionStatus.Completed).ToString(), "Completed"),
        new(((int)ArAnalysisSessionStatus.Failed).ToString(), "Failed")
    ];

    public Task<List<ValueLabelDto>> Handle(GetArAnalysisSessionStatusesLookupQuery request, CancellationToken cancellationToken)
    {
        // Every call returns the same static list instance, and no copy is made.
        return Task.FromResult(Statuses);
    }
}

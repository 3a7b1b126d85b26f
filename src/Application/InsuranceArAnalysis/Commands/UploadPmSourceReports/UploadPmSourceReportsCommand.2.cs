using Ardalis.Result;
using MediatR;
using MeldaLix.Application.Common.Interfaces;

namespace MeldaLix.Application.InsuranceArAnalysis.Commands.UploadPmSourceReports;

public class UploadPmSourceReportsCommand : IRequest<Result>
{
    public int SessionId { get; set; }
    /// <summary>
    /// An empty list stores nothing but still marks the session as having source reports.
    /// </summary>
    public List<PmFileInput> Files { get; set; } = [];
}

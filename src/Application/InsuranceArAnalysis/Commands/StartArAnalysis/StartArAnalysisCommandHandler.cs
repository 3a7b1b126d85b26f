using Ardalis.Result;
using MeldaLix.Application.Common.Interfaces;
using MediatR;

namespace MeldaLix.Application.InsuranceArAnalysis.Commands.StartArAnalysis;

public partial class StartArAnalysisCommandHandler : IRequestHandler<StartArAnalysisCommand, Result>
{
    private readonly IApplicationDbContext _context;
    private readonly IArAnalysisPipelineResumer _pipelineResumer;
    private readonly IArSessionEventLogger _eventLogger;

    /// <summary>
    /// Takes the context, pipeline resumer and event logger used to start a session's analysis run.
    /// </summary>
    public StartArAnalysisCommandHandler(IApplicationDbContext context, IArAnalysisPipelineResumer pipelineResumer, IArSessionEventLogger eventLogger)
    {
        _context = context;
        _pipelineResumer = pipelineResumer;
        _eventLogger = eventLogger;
    }
}

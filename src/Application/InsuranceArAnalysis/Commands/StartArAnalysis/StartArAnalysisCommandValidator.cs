/*
 * Declares the only rule for starting an analysis: the session id must not be empty.
 */
using FluentValidation;

namespace MeldaLix.Application.InsuranceArAnalysis.Commands.StartArAnalysis;

public class StartArAnalysisCommandValidator : AbstractValidator<StartArAnalysisCommand>
{
    public StartArAnalysisCommandValidator()
    {
        RuleFor(c => c.SessionId).NotEmpty();
    }
}

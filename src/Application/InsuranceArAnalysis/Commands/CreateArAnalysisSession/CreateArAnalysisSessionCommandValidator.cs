/*
 * Rejects a command whose practice name is empty or over 500 characters, or whose SourceType is
 * not a defined enum value.
 */
using FluentValidation;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.InsuranceArAnalysis.Commands.CreateArAnalysisSession;

public class CreateArAnalysisSessionCommandValidator : AbstractValidator<CreateArAnalysisSessionCommand>
{
    public CreateArAnalysisSessionCommandValidator()
    {
        RuleFor(c => c.PracticeName).NotEmpty().MaximumLength(500);
        RuleFor(c => c.SourceType).IsInEnum();
    }
}

/*
 * Requires a session id and a file name of at most 500 characters on an intake upload request.
 */
using FluentValidation;

namespace MeldaLix.Application.InsuranceArAnalysis.Commands.UploadArIntakeFile;

public class UploadArIntakeFileCommandValidator : AbstractValidator<UploadArIntakeFileCommand>
{
    public UploadArIntakeFileCommandValidator()
    {
        RuleFor(c => c.SessionId).NotEmpty();
        RuleFor(c => c.FileName).NotEmpty().MaximumLength(500);
    }
}

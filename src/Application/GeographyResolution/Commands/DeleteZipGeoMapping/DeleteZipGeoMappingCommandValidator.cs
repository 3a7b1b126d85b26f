/*
 * Rejects a delete request whose Id is empty, meaning the default value of its type.
 */
using FluentValidation;

namespace MeldaLix.Application.GeographyResolution.Commands.DeleteZipGeoMapping;

public class DeleteZipGeoMappingCommandValidator : AbstractValidator<DeleteZipGeoMappingCommand>
{
    public DeleteZipGeoMappingCommandValidator()
    {
        RuleFor(c => c.Id)
            .NotEmpty();
    }
}

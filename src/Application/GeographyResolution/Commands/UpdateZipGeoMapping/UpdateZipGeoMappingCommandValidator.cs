/*
 * Checks an update request before the handler runs. Required text fields must be non-empty and
 * within their length limits, the three enum fields must hold defined values, and the optional geo
 * fields are length-checked only when supplied.
 */
using FluentValidation;

namespace MeldaLix.Application.GeographyResolution.Commands.UpdateZipGeoMapping;

public class UpdateZipGeoMappingCommandValidator : AbstractValidator<UpdateZipGeoMappingCommand>
{
    public UpdateZipGeoMappingCommandValidator()
    {
        RuleFor(c => c.Id)
            .NotEmpty();

        RuleFor(c => c.MappingName)
            .NotEmpty()
            .MaximumLength(200);

        RuleFor(c => c.FsCategory)
            .IsInEnum();

        RuleFor(c => c.MappingType)
            .IsInEnum();

        RuleFor(c => c.Source)
            .IsInEnum();

        // NotEmpty also rejects whitespace-only text, so the handler's Trim never yields an empty
        // State; lengths are measured before trimming.
        RuleFor(c => c.State)
            .NotEmpty()
            .MaximumLength(2);

        RuleFor(c => c.Zip)
            .NotEmpty()
            .MaximumLength(10);

        RuleFor(c => c.GeoCode)
            .MaximumLength(50)
            .When(c => !string.IsNullOrEmpty(c.GeoCode));

        RuleFor(c => c.GeoName)
            .MaximumLength(200)
            .When(c => !string.IsNullOrEmpty(c.GeoName));

        // Both ends are included: 2000 and 2100 pass, and 1999 fails.
        RuleFor(c => c.Year)
            .InclusiveBetween(2000, 2100);

        // A quarter is optional; when given it is 1 to 4.
        RuleFor(c => c.Quarter)
            .InclusiveBetween(1, 4);
    }
}

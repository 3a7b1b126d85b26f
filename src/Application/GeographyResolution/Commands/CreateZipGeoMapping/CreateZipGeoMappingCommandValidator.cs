/*
 * Declares FluentValidation rules for the create command: required text with length caps, defined
 * enum values, caps on the optional geography text, and numeric ranges for Year and Quarter.
 */
using MeldaLix.Domain.Enums;

using FluentValidation;

namespace MeldaLix.Application.GeographyResolution.Commands.CreateZipGeoMapping;

/// <summary>
/// Validates <see cref="CreateZipGeoMappingCommand"/> before it reaches the handler.
/// </summary>
public class CreateZipGeoMappingCommandValidator : AbstractValidator<CreateZipGeoMappingCommand>
{
    public CreateZipGeoMappingCommandValidator()
    {
        RuleFor(c => c.MappingName)
            .NotEmpty()
            .MaximumLength(200);

        RuleFor(c => c.FsCategory)
            .IsInEnum();

        RuleFor(c => c.MappingType)
            .IsInEnum();

        RuleFor(c => c.Source)
            .IsInEnum();

        // State: USPS two-letter abbreviation
        RuleFor(c => c.State)
            .NotEmpty()
            .MaximumLength(2);

        RuleFor(c => c.Zip)
            .NotEmpty()
            .MaximumLength(10);

        // Null or empty values skip the cap. A whitespace-only value passes, and the handler later
        // stores it as null.
        RuleFor(c => c.GeoCode)
            .MaximumLength(50)
            .When(c => !string.IsNullOrEmpty(c.GeoCode));

        RuleFor(c => c.GeoName)
            .MaximumLength(200)
            .When(c => !string.IsNullOrEmpty(c.GeoName));

        // Both ends count: 2000 and 2100 pass, 2101 fails.
        RuleFor(c => c.Year)
            .InclusiveBetween(2000, 2100);

        // A quarter is optional; when given it is 1 to 4.
        RuleFor(c => c.Quarter)
            .InclusiveBetween(1, 4);
    }
}

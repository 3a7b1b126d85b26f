/*
 * Rejects malformed column-preference save requests: the table key must be a short token of
 * letters, digits, hyphens or underscores, and the column list must be non-empty, within the
 * column cap, contain a visible column and have unique keys, each non-empty and bounded.
 */
using MeldaLix.Application.ColumnPreferences.Models;
using FluentValidation;

namespace MeldaLix.Application.ColumnPreferences.Commands.SaveColumnPreferences;

/// <summary>Validates the payload of a column preferences save request.</summary>
public class SaveColumnPreferencesCommandValidator : AbstractValidator<SaveColumnPreferencesCommand>
{
    private const int MaxColumns = 60;
    private const int MaxKeyLength = 100;

    public SaveColumnPreferencesCommandValidator()
    {
        RuleFor(x => x.TableKey)
            .NotEmpty()
            .MaximumLength(MaxKeyLength)
            .Matches(@"^[a-zA-Z0-9_-]+$")
            .WithMessage("tableKey must contain only letters, digits, hyphens or underscores.");

        RuleFor(x => x.Columns)
            .Cascade(CascadeMode.Stop)
            .NotEmpty().WithMessage("At least one column is required.")
            .Must(c => c.Count <= MaxColumns)
                .WithMessage($"A grid cannot have more than {MaxColumns} columns.")
            .Must(c => c.Any(col => col.Visible))
                .WithMessage("At least one column must be visible.")
            .Must(HasNoDuplicateKeys)
                .WithMessage("Duplicate column keys are not allowed.");

        RuleForEach(x => x.Columns).ChildRules(col =>
        {
            col.RuleFor(c => c.Key).NotEmpty().MaximumLength(MaxKeyLength);
        });
    }

    /// <summary>
    /// Null keys become empty and keys are trimmed before ordinal comparison, so "Name" and " Name"
    /// collide but "name" and "Name" do not.
    /// </summary>
    private static bool HasNoDuplicateKeys(IReadOnlyList<ColumnPreferenceDto> columns) =>
        columns.Select(c => (c.Key ?? string.Empty).Trim()).Distinct(StringComparer.Ordinal).Count() == columns.Count;
}

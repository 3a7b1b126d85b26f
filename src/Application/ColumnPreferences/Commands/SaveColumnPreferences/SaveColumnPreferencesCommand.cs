using MeldaLix.Application.ColumnPreferences.Models;
using MediatR;

namespace MeldaLix.Application.ColumnPreferences.Commands.SaveColumnPreferences;

/// <summary>Saves column preferences for a given table key.</summary>
/// <param name="TableKey">Identifier for the table (e.g. "wcpc-data-table").</param>
/// <param name="Columns">Columns with their visibility and order states.</param>
public record SaveColumnPreferencesCommand(
    string TableKey,
    IReadOnlyList<ColumnPreferenceDto> Columns) : IRequest<ColumnPreferencesResponse>;

using MeldaLix.Application.ColumnPreferences.Models;
using MediatR;

namespace MeldaLix.Application.ColumnPreferences.Queries.GetColumnPreferences;

/// <summary>Retrieves saved column preferences for a given table key.</summary>
/// <param name="TableKey">Identifier of the table (e.g. "wcpc-data-table").</param>
public record GetColumnPreferencesQuery(string TableKey) : IRequest<ColumnPreferencesResponse>;

/*
 * Immutable records carrying each table's column visibility and order, as inputs and results.
 */
namespace MeldaLix.Application.ColumnPreferences.Models;

public record ColumnPreferenceDto(string Key, bool Visible, int Order);

public record ColumnPreferencesResponse(string TableKey, IReadOnlyList<ColumnPreferenceDto> Columns);

using MeldaLix.Application.Common.Models;
using MediatR;

namespace MeldaLix.Application.Lookups.Queries.GetSpecialtiesLookup;

/// <summary>
/// Lookup: medical specialties.
/// </summary>
public record GetSpecialtiesLookupQuery : IRequest<List<ValueLabelDto>>;

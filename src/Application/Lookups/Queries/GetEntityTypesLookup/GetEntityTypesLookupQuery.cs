/*
 * Asks for the entity types as value and label pairs.
 */
using MeldaLix.Application.Common.Models;
using MediatR;

namespace MeldaLix.Application.Lookups.Queries.GetEntityTypesLookup;

public record GetEntityTypesLookupQuery : IRequest<List<ValueLabelDto>>;

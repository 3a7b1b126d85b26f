/*
 * Parameterless MediatR request whose handler must answer with a list of ValueLabelDto items.
 */
using Ardalis.Result;
using MeldaLix.Application.Common.Models;
using MediatR;

namespace MeldaLix.Application.Lookups.Queries.GetLocationTypesLookup;

public record GetLocationTypesLookupQuery : IRequest<List<ValueLabelDto>>;

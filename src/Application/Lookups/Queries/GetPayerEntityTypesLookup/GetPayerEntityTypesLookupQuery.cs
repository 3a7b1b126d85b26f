/*
 * Parameterless MediatR request; the response its handler returns is a ValueLabelDto list.
 */
using Ardalis.Result;
using MeldaLix.Application.Common.Models;
using MediatR;

namespace MeldaLix.Application.Lookups.Queries.GetPayerEntityTypesLookup;

public record GetPayerEntityTypesLookupQuery : IRequest<List<ValueLabelDto>>;

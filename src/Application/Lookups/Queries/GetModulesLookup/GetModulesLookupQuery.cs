/*
 * Parameterless MediatR request answered by a flat list of ModuleLookupDto records, where ParentId
 * may be null.
 */
using Ardalis.Result;
using MediatR;

namespace MeldaLix.Application.Lookups.Queries.GetModulesLookup;

public record ModuleLookupDto(
    Guid Id,
    string Name,
    Guid? ParentId
);

public record GetModulesLookupQuery : IRequest<List<ModuleLookupDto>>;

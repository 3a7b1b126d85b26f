/*
 * MediatR request carrying a facility's fields, answered with an Ardalis Result that wraps a Guid.
 */
using Ardalis.Result;
using MediatR;
namespace MeldaLix.Application.Facilities.Commands.CreateFacility;

/// <summary>
/// IsActive defaults to true, so callers may leave it out.
/// </summary>
public record CreateFacilityCommand(Guid OrganizationId, string Name, string FacilityType, string AddressLine1,
    string? AddressLine2, string ZipCode, Guid EntityId, string? PosCode, bool IsActive = true) : IRequest<Result<Guid>>;

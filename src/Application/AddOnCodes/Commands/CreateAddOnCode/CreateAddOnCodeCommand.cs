/*
 * Bundles the fields for creating an add-on code into a MediatR request whose handler answers with
 * a Guid.
 */
using MeldaLix.Domain.Enums;
using MediatR;

namespace MeldaLix.Application.AddOnCodes.Commands.CreateAddOnCode;

/// <summary>
/// Callers that omit the optional arguments get null effective dates and IsActive set to true.
/// </summary>
public record CreateAddOnCodeCommand(
    string Code,
    string ShortDescription,
    string LongDescription,
    CptHcpcsCodeType CodeType,
    DateTime? EffectiveStartDate = null,
    DateTime? EffectiveEndDate = null,
    bool IsActive = true) : IRequest<Guid>;

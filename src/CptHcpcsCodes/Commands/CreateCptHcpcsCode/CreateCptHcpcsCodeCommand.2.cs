using MeldaLix.Domain.Enums;
using MediatR;

namespace MeldaLix.Application.CptHcpcsCodes.Commands.CreateCptHcpcsCode;

/// <summary>
/// MediatR returns the new record's Guid; omitted flags mean active and not add-on.
/// </summary>
public record CreateCptHcpcsCodeCommand(
    string Code,
    string ShortDescription,
    string LongDescription,
    CptHcpcsCodeType CodeType,
    bool IsAddOn = false,
    DateTime? EffectiveStartDate = null,
    DateTime? EffectiveEndDate = null,
    bool IsActive = true
) : IRequest<Guid>;

/*
 * MediatR request carrying every editable field of the add-on code identified by Id; it yields no
 * response value.
 */
using MediatR;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.AddOnCodes.Commands.UpdateAddOnCode;

public record UpdateAddOnCodeCommand(
    Guid Id,
    string Code,
    string ShortDescription,
    string LongDescription,
    CptHcpcsCodeType CodeType,
    DateTime? EffectiveStartDate,
    DateTime? EffectiveEndDate,
    bool IsActive) : IRequest;

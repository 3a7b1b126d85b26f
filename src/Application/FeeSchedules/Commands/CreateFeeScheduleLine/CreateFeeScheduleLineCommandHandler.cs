/*
 * Adds one line to an existing fee schedule and returns the new line's id. It first confirms the
 * parent schedule exists, then builds the line from the request with its code fields trimmed, and
 * finally saves it.
 */
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;
using FluentValidation;
using MeldaLix.Application.Common.Exceptions;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.FeeSchedules.Commands.CreateFeeScheduleLine;

public class CreateFeeScheduleLineCommandHandler : IRequestHandler<CreateFeeScheduleLineCommand, Guid>
{
    private readonly IApplicationDbContext _context;

    public CreateFeeScheduleLineCommandHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<Guid> Handle(CreateFeeScheduleLineCommand request, CancellationToken cancellationToken)
    {
        // AnyAsync only tests for a matching id without loading the schedule, and a missing parent
        // throws before anything is added.
        var exists = await _context.FeeSchedules.AnyAsync(f => f.Id == request.FeeScheduleId, cancellationToken);
        if (!exists)
        {
            throw new NotFoundException("FeeSchedule", request.FeeScheduleId);
        }

        // A blank or whitespace-only Zip or Modifier becomes null rather than an empty string.
        // CptHcpcs is trimmed with no null check, so the request must supply it.
        var entity = new FeeScheduleLine
        {
            Id = Guid.NewGuid(),
            FeeScheduleId = request.FeeScheduleId,
            Zip = string.IsNullOrWhiteSpace(request.Zip) ? null : request.Zip.Trim(),
            CptHcpcs = request.CptHcpcs.Trim(),
            Modifier = string.IsNullOrWhiteSpace(request.Modifier) ? null : request.Modifier.Trim(),
            FeeAmount = request.FeeAmount,
            Rv = request.Rv,
            PctcIndicator = request.PctcIndicator,
            Fee50th = request.Fee50th,
            Fee60th = request.Fee60th,
            Fee70th = request.Fee70th,
            Fee75th = request.Fee75th,
            Fee80th = request.Fee80th,
            Fee85th = request.Fee85th,
            Fee90th = request.Fee90th,
            Fee95th = request.Fee95th,
        };

        _context.FeeScheduleLines.Add(entity);
        // The id is generated here in code, so the returned value is known before the save runs.
        await _context.SaveChangesAsync(cancellationToken);

        return entity.Id;
    }
}

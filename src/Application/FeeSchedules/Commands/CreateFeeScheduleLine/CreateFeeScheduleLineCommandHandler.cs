using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;
using FluentValidation;
using MeldaLix.Application.Common.Exceptions;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.FeeSchedules.Commands.CreateFeeScheduleLine;

public record CreateFeeScheduleLineCommand : IRequest<Guid>
{
    public Guid FeeScheduleId { get; set; }
    public string? Zip { get; set; }
    public string CptHcpcs { get; set; } = null!;
    public string? Modifier { get; set; }
    public decimal FeeAmount { get; set; }
    public decimal? Rv { get; set; }
    public PctcIndicator? PctcIndicator { get; set; }
    public decimal? Fee50th { get; set; }
    public decimal? Fee60th { get; set; }
    public decimal? Fee70th { get; set; }
    public decimal? Fee75th { get; set; }
    public decimal? Fee80th { get; set; }
    public decimal? Fee85th { get; set; }
    public decimal? Fee90th { get; set; }
    public decimal? Fee95th { get; set; }
}

public class CreateFeeScheduleLineCommandHandler : IRequestHandler<CreateFeeScheduleLineCommand, Guid>
{
    private readonly IApplicationDbContext _context;

    public CreateFeeScheduleLineCommandHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<Guid> Handle(CreateFeeScheduleLineCommand request, CancellationToken cancellationToken)
    {
        // This runs before building the line so a missing schedule surfaces as NotFoundException
        // instead of a foreign key failure on save.
        var exists = await _context.FeeSchedules.AnyAsync(f => f.Id == request.FeeScheduleId, cancellationToken);
        if (!exists)
        {
            throw new NotFoundException("FeeSchedule", request.FeeScheduleId);
        }

        // Blank or whitespace-only Zip and Modifier are stored as null rather than empty, so "no
        // value" has one form in the table. CptHcpcs is trimmed without a null check because the
        // validator's NotEmpty rule rejects null first.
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
        await _context.SaveChangesAsync(cancellationToken);

        // The key comes from Guid.NewGuid here, not from the database.
        return entity.Id;
    }
}

public class CreateFeeScheduleLineCommandValidator : AbstractValidator<CreateFeeScheduleLineCommand>
{
    public CreateFeeScheduleLineCommandValidator()
    {
        RuleFor(c => c.FeeScheduleId)
            .NotEmpty();

        // The 20-character limit is also checked before trimming.
        RuleFor(c => c.CptHcpcs)
            .NotEmpty()
            .MaximumLength(20);

        // The length check applies to the raw, untrimmed value, so padded input can fail even
        // though the stored value would fit.
        RuleFor(c => c.Modifier)
            .MaximumLength(10)
            .When(c => !string.IsNullOrEmpty(c.Modifier));

        // Zero is allowed; only negative fees are rejected. The percentile fees have no rule, so
        // any value passes.
        RuleFor(c => c.FeeAmount)
            .GreaterThanOrEqualTo(0);

        RuleFor(c => c.Rv)
            .GreaterThanOrEqualTo(0)
            .When(c => c.Rv.HasValue);

        // The enum check stops out-of-range integers cast to PctcIndicator; null skips it.
        RuleFor(c => c.PctcIndicator)
            .IsInEnum()
            .When(c => c.PctcIndicator.HasValue);
    }
}

using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;
using FluentValidation;
using MediatR;

namespace MeldaLix.Application.CptHcpcsCodes.Commands.CreateCptHcpcsCode;

/// <summary>
/// Command to create a new CPT/HCPCS code in the master reference table. MediatR returns the new
/// record's Guid; omitted flags mean active and not add-on.
/// </summary>
public class CreateCptHcpcsCodeCommand : IRequest<Guid>
{
    /// <summary>CPT or HCPCS code value (e.g. 99213, J3490).</summary>
    public string Code { get; init; } = string.Empty;

    /// <summary>Short description of the code.</summary>
    public string ShortDescription { get; init; } = string.Empty;

    /// <summary>Optional long description.</summary>
    public string? LongDescription { get; init; }

    /// <summary>Classification: CPT or HCPCS.</summary>
    public CptHcpcsCodeType CodeType { get; init; }

    /// <summary>True for add-on codes.</summary>
    public bool IsAddOn { get; init; } = false;

    /// <summary>Date from which this code is valid.</summary>
    public DateTime? EffectiveStartDate { get; init; }

    /// <summary>Optional date after which this code is no longer valid.</summary>
    public DateTime? EffectiveEndDate { get; init; }

    /// <summary>Whether the code is active.</summary>
    public bool IsActive { get; init; } = true;
}

public class CreateCptHcpcsCodeCommandHandler : IRequestHandler<CreateCptHcpcsCodeCommand, Guid>
{
    private readonly IApplicationDbContext _context;

    public CreateCptHcpcsCodeCommandHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<Guid> Handle(CreateCptHcpcsCodeCommand request, CancellationToken cancellationToken)
    {
        // Code and ShortDescription are trimmed, so the lengths the validator checked include any
        // surrounding whitespace that is not stored.
        var entity = new CptHcpcsCode
        {
            Id                = Guid.NewGuid(),
            Code              = request.Code.Trim(),
            ShortDescription  = request.ShortDescription.Trim(),
            LongDescription   = string.IsNullOrWhiteSpace(request.LongDescription) ? null : request.LongDescription.Trim(),
            CodeType          = request.CodeType,
            IsAddOn           = request.IsAddOn,
            EffectiveStartDate = request.EffectiveStartDate,
            EffectiveEndDate   = request.EffectiveEndDate,
            IsActive           = request.IsActive
        };

        _context.CptHcpcsCodes.Add(entity);
        // Nothing here checks for an existing entry with the same Code; a duplicate is only
        // refused if the database enforces it, and then the save throws.
        await _context.SaveChangesAsync(cancellationToken);

        // The Id is read after the save succeeds, so a failed save returns no Id.
        return entity.Id;
    }
}

/*
 * Loads one payer by id, with its addresses, phones, emails and plans, in a single untracked query
 * and maps it into a detail DTO wrapped in an Ardalis Result. A missing payer yields NotFound. A
 * second query for the creator's display name runs only when CreatedBy parses as a Guid.
 */
using Ardalis.Result;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Payers.Models;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Payers.Queries.GetPayerDetail;

public class GetPayerDetailQueryHandler : IRequestHandler<GetPayerDetailQuery, Result<PayerDetailDto>>
{
    private readonly IApplicationDbContext _context;

    public GetPayerDetailQueryHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<Result<PayerDetailDto>> Handle(GetPayerDetailQuery request, CancellationToken cancellationToken)
    {
        // Results are not tracked, so changes made to these entities would not be saved through
        // this context.
        var payer = await _context.Payers
            .Include(p => p.PayerAddresses)
            .Include(p => p.PayerPhones)
            .Include(p => p.PayerEmails)
            .Include(p => p.Plans)
            .AsNoTracking()
            .FirstOrDefaultAsync(p => p.Id == request.Id, cancellationToken);

        if (payer is null) return Result.NotFound();

        string? createdByName = null;
        // A CreatedBy value that is blank or not a Guid, or a Guid with no matching user, leaves
        // createdByName null.
        if (!string.IsNullOrWhiteSpace(payer.CreatedBy) && Guid.TryParse(payer.CreatedBy, out var creatorId))
        {
            createdByName = await _context.Users
                .Where(u => u.Id == creatorId)
                .Select(u => string.IsNullOrWhiteSpace(u.UserName) ? u.Email : u.UserName)
                .FirstOrDefaultAsync(cancellationToken);
        }

        // Linked plans are sorted by PlanName, and each one repeats the payer's name.
        var linkedPlans = payer.Plans
            .OrderBy(pl => pl.PlanName)
            .Select(pl => new PayerLinkedPlanDto(pl.Id, pl.PlanName, payer.PayerName,
                pl.PlanCategory, pl.PlanIdPrefix, pl.PlanType))
            .ToList();

        // The plan id list is built from payer.Plans without sorting, so its order can differ from
        // linkedPlans.
        var dto = new PayerDetailDto(
            payer.Id, payer.OrganizationId, payer.PayerName, payer.Aliases,
            payer.EntityType, payer.InsuranceSubCategory, payer.Status,
            payer.PayerAddresses.Select(a => new PayerAddressDto(a.Id, a.AddressLine1, a.AddressLine2, a.City, a.State, a.Zip, a.Label)).ToList(),
            payer.PayerPhones.Select(ph => new PayerPhoneDto(ph.Id, ph.PhoneNumber, ph.Label)).ToList(),
            payer.PayerEmails.Select(e => new PayerEmailDto(e.Id, e.EmailAddress, e.Label)).ToList(),
            payer.Plans.Select(pl => pl.Id).ToList(),
            linkedPlans)
        {
            CreatedAt = payer.CreatedAt,
            UpdatedAt = payer.UpdatedAt,
            CreatedByName = createdByName
        };

        return Result.Success(dto);
    }
}

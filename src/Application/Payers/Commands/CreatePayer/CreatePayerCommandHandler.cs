/*
 * Creates a payer inside an organization and returns its new Guid wrapped in an Ardalis Result, or
 * NotFound or Invalid when a check fails. The name is checked first, then the organization's
 * existence, then whether a payer there already has the same trimmed name. The payer entity is
 * built with trimmed values and child addresses, phones and emails, and every plan id is checked
 * against the organization. The payer is saved, then the requested plans are loaded, pointed at
 * it, and saved in a second call.
 */
using Ardalis.GuardClauses;
using Ardalis.Result;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;
using Microsoft.EntityFrameworkCore;
using MediatR;

namespace MeldaLix.Application.Payers.Commands.CreatePayer;

public class CreatePayerCommandHandler : IRequestHandler<CreatePayerCommand, Result<Guid>>
{
    private readonly IApplicationDbContext _context;
    private readonly IUser _user;

    public CreatePayerCommandHandler(IApplicationDbContext context, IUser user)
    {
        _context = context;
        _user = user;
    }

    public async Task<Result<Guid>> Handle(CreatePayerCommand request, CancellationToken cancellationToken)
    {
        // Guard throws an ArgumentException instead of returning a Result, so a blank name
        // surfaces as an exception; passing it also makes the later PayerName.Trim() calls
        // non-null.
        Guard.Against.NullOrWhiteSpace(request.PayerName, nameof(request.PayerName));

        // FindAsync looks up by primary key, and a missing organization returns NotFound before
        // any entity is tracked.
        var organization = await _context.Organizations.FindAsync(new object[] { request.OrganizationId }, cancellationToken);
        if (organization == null)
            return Result.NotFound();

        // Check for duplicate payer name in the same organization
        var duplicateExists = await _context.Payers
            .AnyAsync(p => p.OrganizationId == request.OrganizationId
                        && p.PayerName.Trim() == request.PayerName.Trim(), cancellationToken);

        // Names are compared after trimming both sides, so "Acme " collides with an existing
        // "Acme" in the same organization.
        if (duplicateExists)
            return Result.Invalid(new ValidationError($"A payer with the name '{request.PayerName.Trim()}' already exists."));

        // Id is generated here rather than by the database, so the children below can set PayerId
        // before anything is saved.
        var payer = new Payer
        {
            Id = Guid.NewGuid(),
            OrganizationId = request.OrganizationId,
            PayerName = request.PayerName.Trim(),
            Aliases = request.Aliases?.Trim(),
            EntityType = request.EntityType,
            InsuranceSubCategory = request.EntityType == PayerEntityType.Insurance ? request.InsuranceSubCategory : null,
            Status = request.Status,
            CreatedBy = _user.Id // Hydrate CreatedBy
        };

        // Add child addresses
        if (request.Addresses?.Count > 0)
        {
            // An address with a blank AddressLine1 is skipped without error; missing City, State
            // or Zip become empty strings, while AddressLine2 and Label stay null.
            foreach (var addr in request.Addresses)
            {
                if (!string.IsNullOrWhiteSpace(addr.AddressLine1))
                {
                    payer.PayerAddresses.Add(new PayerAddress
                    {
                        Id = Guid.NewGuid(),
                        PayerId = payer.Id,
                        AddressLine1 = addr.AddressLine1.Trim(),
                        AddressLine2 = addr.AddressLine2?.Trim(),
                        City = addr.City?.Trim() ?? "",
                        State = addr.State?.Trim() ?? "",
                        Zip = addr.Zip?.Trim() ?? "",
                        Label = addr.Label?.Trim()
                    });
                }
            }
        }

        // Add child phone numbers
        if (request.PhoneNumbers?.Count > 0)
        {
            // A phone entry with a blank PhoneNumber is dropped, and a null Label stays null.
            foreach (var phone in request.PhoneNumbers)
            {
                if (!string.IsNullOrWhiteSpace(phone.PhoneNumber))
                {
                    payer.PayerPhones.Add(new PayerPhone
                    {
                        Id = Guid.NewGuid(),
                        PayerId = payer.Id,
                        PhoneNumber = phone.PhoneNumber.Trim(),
                        Label = phone.Label?.Trim()
                    });
                }
            }
        }

        // Add child emails
        if (request.Emails?.Count > 0)
        {
            // An email entry with a blank EmailAddress is dropped the same way.
            foreach (var email in request.Emails)
            {
                if (!string.IsNullOrWhiteSpace(email.EmailAddress))
                {
                    payer.PayerEmails.Add(new PayerEmail
                    {
                        Id = Guid.NewGuid(),
                        PayerId = payer.Id,
                        EmailAddress = email.EmailAddress.Trim(),
                        Label = email.Label?.Trim()
                    });
                }
            }
        }

        // A plan from another organization is refused before anything is saved.
        if (request.PlanIds?.Count > 0 && await _context.Plans.AnyAsync(pl => request.PlanIds.Contains(pl.Id) && pl.OrganizationId != request.OrganizationId, cancellationToken))
            return Result.Invalid(new ValidationError("One or more plans do not belong to the current organization."));

        // Add also tracks the child entities held in the payer's collections, so one
        // SaveChangesAsync inserts the whole graph.
        _context.Payers.Add(payer);

        // Save payer first so it has a persistent Id for FK references
        await _context.SaveChangesAsync(cancellationToken);

        // Link selected plans to the newly created payer
        if (request.PlanIds?.Count > 0)
        {
            // Contains over the id list becomes a set membership test in the query, so only
            // existing plans come back.
            var plans = await _context.Plans
                .Where(pl => request.PlanIds.Contains(pl.Id))
                .ToListAsync(cancellationToken);

            // Ids matching no plan are ignored; a plan from another organization was refused above.
            foreach (var plan in plans)
            {
                // Assigning PayerId replaces whatever payer the plan pointed to before, so a plan
                // already linked elsewhere moves to this payer.
                plan.PayerId = payer.Id;
            }

            // Only runs when plans were requested, persisting the new links in a second save.
            await _context.SaveChangesAsync(cancellationToken);
        }

        // The returned Id is the one generated in memory at construction, which is also the value
        // that was saved.
        return Result.Success(payer.Id);
    }
}

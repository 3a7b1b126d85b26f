/*
 * Updates an existing payer from a MediatR command and reports the outcome as an Ardalis Result
 * instead of throwing for missing records or name clashes. The handler loads the payer with its
 * addresses, phones and emails, checks the target organization and the name's uniqueness, then
 * copies scalar fields and rebuilds each contact list the request supplies. Plans follow the
 * entity type: non-insurance payers lose their linked plans and those plans' participations, while
 * insurance payers have selected plans unlinked or linked. Every change is staged on the shared
 * context and written by one SaveChangesAsync at the end.
 */
using Ardalis.GuardClauses;
using Ardalis.Result;
using MeldaLix.Application.Common.Interfaces;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Payers.Commands.UpdatePayer;

public class UpdatePayerCommandHandler : IRequestHandler<UpdatePayerCommand, Result>
{
    private readonly IApplicationDbContext _context;

    public UpdatePayerCommandHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<Result> Handle(UpdatePayerCommand request, CancellationToken cancellationToken)
    {
        // A blank name throws from the guard instead of becoming an Invalid result, so callers see
        // an exception for this case.
        Guard.Against.NullOrWhiteSpace(request.PayerName);

        // The three contact collections are loaded eagerly so the replacement steps below can
        // remove the stored rows without further queries.
        var payer = await _context.Payers
            .Include(p => p.PayerAddresses)
            .Include(p => p.PayerPhones)
            .Include(p => p.PayerEmails)
            .FirstOrDefaultAsync(p => p.Id == request.Id, cancellationToken);

        if (payer == null)
        {
            return Result.NotFound();
        }

        // FindAsync takes the key values as an object array; a missing organization gives the same
        // NotFound as a missing payer, so the caller cannot tell which one was absent.
        var organization = await _context.Organizations.FindAsync(new object[] { request.OrganizationId }, cancellationToken);
        if (organization == null)
        {
            return Result.NotFound();
        }

        // The check is scoped to the target organization, excludes the payer being edited and
        // compares trimmed names, so renaming "Acme " to "Acme" does not clash with itself but
        // does clash with another payer named "Acme" in that organization.
        var exists = await _context.Payers
            .AnyAsync(p => p.OrganizationId == request.OrganizationId
                        && p.Id != request.Id
                        && p.PayerName.Trim() == request.PayerName.Trim(),
                      cancellationToken);

        if (exists)
        {
            return Result.Invalid(new List<ValidationError>
            {
                new ValidationError($"A payer with the name '{request.PayerName.Trim()}' already exists.")
            });
        }

        payer.PayerName = request.PayerName.Trim();
        payer.Aliases = request.Aliases?.Trim();
        payer.EntityType = request.EntityType;
        // The sub-category is kept only for insurance payers; any other type clears it even when
        // the request sends one.
        payer.InsuranceSubCategory = request.EntityType != MeldaLix.Domain.Enums.PayerEntityType.Insurance
            ? null
            : request.InsuranceSubCategory;
        payer.Status = request.Status;
        payer.OrganizationId = request.OrganizationId;

        // Update Addresses; a list left out (null) keeps the stored records.
        var existingAddrs = request.Addresses is null ? [] : payer.PayerAddresses.ToList();
        foreach (var ea in existingAddrs)
        {
            _context.PayerAddresses.Remove(ea);
        }
        
        // An empty list is not the same as null: Addresses = [] removes every stored address and
        // adds none, while Addresses = null leaves them untouched. Entries with a blank first line
        // are skipped, and a missing City, State or Zip is stored as an empty string.
        if (request.Addresses?.Count > 0)
        {
            foreach (var addrItem in request.Addresses)
            {
                if (!string.IsNullOrWhiteSpace(addrItem.AddressLine1))
                {
                    _context.PayerAddresses.Add(new MeldaLix.Domain.Entities.PayerAddress
                    {
                        Id = Guid.NewGuid(),
                        PayerId = payer.Id,
                        AddressLine1 = addrItem.AddressLine1.Trim(),
                        AddressLine2 = addrItem.AddressLine2?.Trim(),
                        City = addrItem.City?.Trim() ?? "",
                        State = addrItem.State?.Trim() ?? "",
                        Zip = addrItem.Zip?.Trim() ?? "",
                        Label = addrItem.Label?.Trim()
                    });
                }
            }
        }

        // Update Phones
        var existingPhones = request.PhoneNumbers is null ? [] : payer.PayerPhones.ToList();
        // Phones follow the address rule: null keeps the stored numbers, while any list replaces
        // them all with new rows under fresh ids, skipping blank numbers.
        foreach (var ep in existingPhones)
        {
            _context.PayerPhones.Remove(ep);
        }

        if (request.PhoneNumbers?.Count > 0)
        {
            foreach (var phoneItem in request.PhoneNumbers)
            {
                if (!string.IsNullOrWhiteSpace(phoneItem.PhoneNumber))
                {
                    _context.PayerPhones.Add(new MeldaLix.Domain.Entities.PayerPhone
                    {
                        Id = Guid.NewGuid(),
                        PayerId = payer.Id,
                        PhoneNumber = phoneItem.PhoneNumber.Trim(),
                        Label = phoneItem.Label?.Trim()
                    });
                }
            }
        }

        // Update Emails
        var existingEmails = request.Emails is null ? [] : payer.PayerEmails.ToList();
        // Emails are replaced the same way, so an unchanged address still gets a new id on every
        // update.
        foreach (var ee in existingEmails)
        {
            _context.PayerEmails.Remove(ee);
        }

        if (request.Emails?.Count > 0)
        {
            foreach (var emailItem in request.Emails)
            {
                if (!string.IsNullOrWhiteSpace(emailItem.EmailAddress))
                {
                    _context.PayerEmails.Add(new MeldaLix.Domain.Entities.PayerEmail
                    {
                        Id = Guid.NewGuid(),
                        PayerId = payer.Id,
                        EmailAddress = emailItem.EmailAddress.Trim(),
                        Label = emailItem.Label?.Trim()
                    });
                }
            }
        }

        // A non-insurance payer keeps no plans: every plan linked to it is deleted together with
        // the rendering and group participations that reference those plans.
        if (request.EntityType != MeldaLix.Domain.Enums.PayerEntityType.Insurance)
        {
            var linkedPlans = await _context.Plans
                .Where(pl => pl.PayerId == payer.Id)
                .ToListAsync(cancellationToken);

            if (linkedPlans.Count > 0)
            {
                var linkedPlanIds = linkedPlans.Select(pl => pl.Id).ToList();
                var renderingParticipations = await _context.RenderingProviderPlanParticipations
                    .Where(p => p.PlanId != null && linkedPlanIds.Contains(p.PlanId.Value))
                    .ToListAsync(cancellationToken);
                var groupParticipations = await _context.GroupProviderPlanParticipations
                    .Where(p => p.PlanId != null && linkedPlanIds.Contains(p.PlanId.Value))
                    .ToListAsync(cancellationToken);

                _context.RenderingProviderPlanParticipations.RemoveRange(renderingParticipations);
                _context.GroupProviderPlanParticipations.RemoveRange(groupParticipations);
                _context.Plans.RemoveRange(linkedPlans);
            }
        }
        else
        {
            // Remove selected plans
            if (request.PlanIdsToRemove is { Count: > 0 })
            {
                var plansToRemove = await _context.Plans
                    .Where(pl => pl.PayerId == payer.Id && request.PlanIdsToRemove.Contains(pl.Id))
                    .ToListAsync(cancellationToken);

                // Removing a plan from an insurance payer only clears its PayerId; the plan row
                // stays, and ids not linked to this payer match nothing.
                foreach (var plan in plansToRemove)
                {
                    plan.PayerId = null;
                }
            }

            // Add selected plans
            if (request.PlanIdsToAdd is { Count: > 0 })
            {
                // Plans already linked to this payer are filtered out, so re-adding one changes
                // nothing, and unknown ids are ignored.
                var plansToAdd = await _context.Plans
                    .Where(pl => request.PlanIdsToAdd.Contains(pl.Id) && pl.PayerId != payer.Id)
                    .ToListAsync(cancellationToken);

                foreach (var plan in plansToAdd)
                {
                    // A single plan from another organization fails the whole request; returning
                    // here skips SaveChangesAsync, so none of the changes staged above are written
                    // by this handler.
                    if (plan.OrganizationId != request.OrganizationId)
                    {
                        return Result.Invalid(new List<ValidationError>
                        {
                            new ValidationError("One or more plans do not belong to the current organization.")
                        });
                    }

                    plan.PayerId = payer.Id;
                }
            }
        }

        // All removals, additions and field changes above reach the database together in this one
        // call.
        await _context.SaveChangesAsync(cancellationToken);

        return Result.Success();
    }
}

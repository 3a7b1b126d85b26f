/*
 * Serves the entity-type lookup as a fixed list built once per process. Each enum member becomes a
 * value/label pair: the value is its integer as a string, and the label is display text, some of
 * which spells out abbreviations.
 */
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Enums;
using MediatR;

namespace MeldaLix.Application.Lookups.Queries.GetEntityTypesLookup;

public class GetEntityTypesLookupQueryHandler : IRequestHandler<GetEntityTypesLookupQuery, List<ValueLabelDto>>
{
    /// <summary>
    /// List order sets the order clients see, with Other placed last; values follow the enum's
    /// numbering, not this order.
    /// </summary>
    private static readonly List<ValueLabelDto> Types =
    [
        new(((int)EntityType.MedicalPractice).ToString(), "Medical Practice"),
        new(((int)EntityType.Hospital).ToString(), "Hospital"),
        new(((int)EntityType.AmbulatorySurgeryCenter).ToString(), "Ambulatory Surgery Center (ASC)"),
        new(((int)EntityType.ImagingCenter).ToString(), "Imaging Center"),
        new(((int)EntityType.Laboratory).ToString(), "Laboratory"),
        new(((int)EntityType.UrgentCareCenter).ToString(), "Urgent Care Center"),
        new(((int)EntityType.DmeSupplier).ToString(), "Durable Medical Equipment (DME) Supplier"),
        new(((int)EntityType.StateLicensedFacility).ToString(), "State Licensed Facility"),
        new(((int)EntityType.Mso).ToString(), "Management Service Organization (MSO)"),
        new(((int)EntityType.Other).ToString(), "Other")
    ];

    public Task<List<ValueLabelDto>> Handle(GetEntityTypesLookupQuery request, CancellationToken cancellationToken)
    {
        // No I/O happens, so an already completed task is returned instead of using async.
        return Task.FromResult(Types);
    }
}

/*
 * Answers the plan-type lookup query with a fixed list of value/label pairs, where each value is
 * the PlanType member's integer as a string and the label is display text.
 */
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Enums;
using MediatR;
using System.Collections.Generic;

namespace MeldaLix.Application.Lookups.Queries.GetPlanTypesLookup;

public class GetPlanTypesLookupQueryHandler : IRequestHandler<GetPlanTypesLookupQuery, List<ValueLabelDto>>
{
    /// <summary>
    /// Built once per process, so list order here is the order clients receive.
    /// </summary>
    private static readonly List<ValueLabelDto> Types = new()
    {
        new(((int)PlanType.HMO).ToString(), "HMO"),
        new(((int)PlanType.PPO).ToString(), "PPO"),
        new(((int)PlanType.EPO).ToString(), "EPO"),
        new(((int)PlanType.POS).ToString(), "POS"),
        new(((int)PlanType.Traditional).ToString(), "Traditional"),
        new(((int)PlanType.ManagedCare).ToString(), "Managed Care"),
        new(((int)PlanType.Prime).ToString(), "Prime"),
        new(((int)PlanType.Select).ToString(), "Select"),
        new(((int)PlanType.NotApplicable).ToString(), "N/A")
    };

    /// <summary>
    /// Completes synchronously and returns the same list instance on every call, so a caller that
    /// changes it changes later results.
    /// </summary>
    public Task<List<ValueLabelDto>> Handle(GetPlanTypesLookupQuery request, CancellationToken cancellationToken)
        => Task.FromResult(Types);
}

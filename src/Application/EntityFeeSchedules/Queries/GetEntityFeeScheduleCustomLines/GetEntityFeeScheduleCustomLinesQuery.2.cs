using System.Collections.Generic;
using Ardalis.Result;
using Ardalis.GuardClauses;
using Microsoft.EntityFrameworkCore;

using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;

using System;
using MediatR;
using Shared.Common;
using MeldaLix.Application.Common.Interfaces;

namespace MeldaLix.Application.EntityFeeSchedules.Queries.GetEntityFeeScheduleCustomLines
{
    /// <summary>
    /// Request for one organisation's custom fee schedule lines, filtered to a single service line
    /// kind.
    /// </summary>
    public class GetEntityFeeScheduleCustomLinesQuery : IRequest<Result<List<EntityFeeScheduleCustomLineDto>>>
    {
        public Guid EntityId { get; set; }
        public ServiceLineKind Kind { get; set; }
    }
}

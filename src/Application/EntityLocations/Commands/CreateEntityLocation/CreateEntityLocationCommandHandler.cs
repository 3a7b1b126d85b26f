using Ardalis.Result;
using MeldaLix.Application.Common.Interfaces;
using MediatR;

namespace MeldaLix.Application.EntityLocations.Commands.CreateEntityLocation;

public partial class CreateEntityLocationCommandHandler : IRequestHandler<CreateEntityLocationCommand, Result<Guid>>
{
    private readonly IApplicationDbContext _context;
    /// <summary>
    /// Gives the organization the new location belongs to; Handle is declared in another part of
    /// this partial class.
    /// </summary>
    private readonly ICurrentOrganizationIdProvider _currentOrg;

    public CreateEntityLocationCommandHandler(IApplicationDbContext context, ICurrentOrganizationIdProvider currentOrg)
    {
        _context = context;
        _currentOrg = currentOrg;
    }
}

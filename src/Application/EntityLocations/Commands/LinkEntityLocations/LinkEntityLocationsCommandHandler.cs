using Ardalis.Result;
using MeldaLix.Application.Common.Interfaces;
using MediatR;

namespace MeldaLix.Application.EntityLocations.Commands.LinkEntityLocations;

public partial class LinkEntityLocationsCommandHandler : IRequestHandler<LinkEntityLocationsCommand, Result<int>>
{
    /// <summary>
    /// Handle is declared in another part of this partial class.
    /// </summary>
    private readonly IApplicationDbContext _context;

    public LinkEntityLocationsCommandHandler(IApplicationDbContext context)
    {
        _context = context;
    }
}

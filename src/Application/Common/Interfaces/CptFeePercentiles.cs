/*
 * Holds nullable fee amounts at eight percentiles, from the 50th to the 95th.
 */
using Ardalis.Result;

namespace MeldaLix.Application.Common.Interfaces;

public record CptFeePercentiles(
    decimal? Fee50th,
    decimal? Fee60th,
    decimal? Fee70th,
    decimal? Fee75th,
    decimal? Fee80th,
    decimal? Fee85th,
    decimal? Fee90th,
    decimal? Fee95th);

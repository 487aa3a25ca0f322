/*
 * Positional record wrapping the tag ids whose averages a request asks for.
 */
using System.Collections.Generic;

namespace SellaTra.Presentation.Models.Api
{
    public record TagAveragesRequestDto(IReadOnlyList<int> TagIds);
}

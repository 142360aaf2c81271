/*
 * Declares one immutable record for a search result, in which only SecondaryName may be null.
 */
namespace SelbeTia.Contracts;

public sealed record SearchResultDto(
    string Kind,
    string Name,
    string? SecondaryName,
    string Href);

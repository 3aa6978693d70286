/// <summary>
/// Values combine like bit flags: HasSymbolAndMatch (3) equals HasSymbol (1) | HasMatch (2).
/// </summary>
internal enum MatchState
{
    HasSymbol = 1,
    HasMatch = 2,
    HasSymbolAndMatch = 3
}

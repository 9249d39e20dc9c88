namespace FENDANIA.Portal
{
    /// <summary>
    /// Marks a token as standalone or as the start or end of a pair.
    /// </summary>
    public enum TokenPairType
    {
        NotPair = 0,
        Starting = 1,
        Ending = 2,
        // Names the callers use for the pair tags.
        OpenTag = Starting,
        CloseTag = Ending,
    }
}

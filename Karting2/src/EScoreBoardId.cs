namespace Karting2
{
    /// <summary>
    /// The score boards the game posts scores under.
    /// </summary>
    public enum EScoreBoardId
    {
        Championship
    }
}

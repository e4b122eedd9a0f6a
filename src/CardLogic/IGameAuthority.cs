namespace Torrarex.CardLogic
{
    /// <summary>
    /// The rules of a game, as the Supply calls them through its Authority.
    /// </summary>
    public interface IGameAuthority
    {
        void Reset();
        int GetStartingScore();
        int GetStartingTime();
    }
}

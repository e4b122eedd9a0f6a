using System.Collections.Generic;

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
        bool IsActionAllowed(CardAction action, bool triggerTips);
        int GetScoreForAction(CardAction action);
        int GetMinScore();
        int GetMaxScore();
        void OnRunAction(CardAction action, bool undo, bool triggerTips);
        void OnRunSpecialAction(int tag, bool undo);
        bool IsGameWon();
        void OnGameOver(List<CardAction> fullActionList, List<CardAction> collapsedActionList);
        void Tick(double playedTime);
    }
}

/*
 * Declares the shared card enums, the tip, bonus and deal event signatures, and the small data
 * types that carry tip keys and deal seeds with scripts.
 */
using System;

namespace Torrarex.CardLogic
{
    public enum CardValue
    {
        /// <summary>
        /// None is 0 and stands for a joker; Ace to King run 1 to 13, the numbers CreateCards casts
        /// from.
        /// </summary>
        None,
        Ace,
        Two,
        Three,
        Four,
        Five,
        Six,
        Seven,
        Eight,
        Nine,
        Ten,
        Jack,
        Queen,
        King
    }

    public enum CardSuit
    {
        /// <summary>
        /// CreateCards casts suit numbers 1 to suits, so a two-suit deck gets Clubs and Diamonds.
        /// </summary>
        None,
        Clubs,
        Diamonds,
        Hearts,
        Spades
    }

    public enum CardColor
    {
        None,
        Black,
        Red
    }

    public enum MoveState
    {
        MOVES_AVAILABLE,
        NO_MORE_MOVES,
        NO_MORE_USEFUL_MOVES
    }

    // Opt-in ad bonuses are not part of Klondike.
    public enum OptInAdBonusTypes
    {
        None
    }

    public delegate void OnTipEventHandler(object sender, TipEventArgs e);
    public delegate void OnBonusEffectEventHandler(object sender, EventArgs e);
    public delegate void OnAuthorityDealEventHanlder(object sender, EventArgs e);

    //-------------------------------------------------------------------------------------------------
    //-------------------------------------------------------------------------------------------------
    public class TipEventArgs : EventArgs
    {
        /// <summary>
        /// Program stores this key from OnTip and prints it after the action.
        /// </summary>
        public string Key { get; private set; }

        //-------------------------------------------------------------------------------------------------
        public TipEventArgs(string key)
        {
            Key = key;
        }
    }

    //-------------------------------------------------------------------------------------------------
    //-------------------------------------------------------------------------------------------------
    public class DealData
    {
        /// <summary>
        /// The seed is kept as text; the deal tests parse it with BigInteger.Parse and redeal with
        /// it and Script to rebuild a played layout.
        /// </summary>
        public string Seed { get; private set; }
        public string Script { get; private set; }

        //-------------------------------------------------------------------------------------------------
        public DealData(string seed, string script)
        {
            Seed = seed;
            Script = script;
        }
    }

    /// <summary>
    /// Handed in by the host to animate the shuffle.
    /// </summary>
    public interface ICardAnimator
    {
        void BeginShuffleAnimation();
    }
}

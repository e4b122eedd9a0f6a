using System;
using System.Collections.Generic;
using System.Numerics;

namespace Torrarex.CardLogic
{
    //-------------------------------------------------------------------------------------------------
    //-------------------------------------------------------------------------------------------------
    public class Supply
    {
        public string Name { get; private set; }
        public IGameAuthority Authority { get; set; }
        public Pile RootPile { get; private set; }
        public BigInteger DeckSeed { get; set; }
        // The number of cards in the supply.
        public int Count { get; private set; }
        public ICardAnimator CardAnimator { get; set; }
        public bool WaitingForAnimation { get; set; }
        public bool WaitingForBlockingAnimation { get; set; }

        public int Score { get; set; }
        public static int CumulativeScore { get; set; }
        public long TimePlayed { get; private set; }
        public long CurrentTime { get; private set; }

        /// <summary>
        /// Raised once the cards have been shuffled.
        /// </summary>
        public event EventHandler CardsShuffled;

        private readonly Dictionary<string, Pile> _piles = new Dictionary<string, Pile>();
        private readonly Dictionary<string, string> _options = new Dictionary<string, string>();
        private readonly List<CardAction> _actionList = new List<CardAction>();

        //-------------------------------------------------------------------------------------------------
        public Supply(string name)
        {
            Name = name;
            RootPile = AddPile("Root", "Root");
        }

        //-------------------------------------------------------------------------------------------------
        virtual public Pile AddPile(string name, string type)
        {
            Pile pile = new Pile(this, name, type);
            _piles[name] = pile;
            return pile;
        }

        /// <summary>
        /// Null for a name the supply lacks.
        /// </summary>
        virtual public Pile GetPile(string name)
        {
            Pile pile;
            _piles.TryGetValue(name, out pile);
            return pile;
        }

        /// <summary>
        /// Puts decks x suits x 13 cards, and jokers jokers a deck, into Root.
        /// </summary>
        virtual public void CreateCards(int decks, int suits, int jokers)
        {
            for (int deck = 0; deck < decks; ++deck)
            {
                for (int suit = 1; suit <= suits; ++suit)
                {
                    for (int value = 1; value <= 13; ++value)
                    {
                        RootPile.Add(new Card((CardValue)value, (CardSuit)suit, Count++));
                    }
                }
                for (int joker = 0; joker < jokers; ++joker)
                {
                    RootPile.Add(new Card(CardValue.None, CardSuit.None, Count++));
                }
            }
        }

        //-------------------------------------------------------------------------------------------------
        public IReadOnlyList<CardAction> ActionList
        {
            get { return _actionList; }
        }

        /// <summary>
        /// Null when the option is unset.
        /// </summary>
        virtual public string GetOption(string name)
        {
            string value;
            _options.TryGetValue(name, out value);
            return value;
        }

        //-------------------------------------------------------------------------------------------------
        virtual public void SetOption(string name, string value)
        {
            _options[name] = value;
        }

        /// <summary>
        /// Puts every card back in Root and clears the action list.
        /// </summary>
        virtual public void PrepareGame()
        {
            foreach (Pile pile in _piles.Values)
            {
                if (pile != RootPile)
                {
                    pile.MoveTo(RootPile, pile.Count);
                }
            }
            _actionList.Clear();
            Authority.Reset();
        }

        //-------------------------------------------------------------------------------------------------
        virtual public void OnShuffleCards()
        {
            if (CardsShuffled != null)
            {
                CardsShuffled(this, EventArgs.Empty);
            }
        }

        //-------------------------------------------------------------------------------------------------
        virtual public void StartGame()
        {
            Score = Authority.GetStartingScore();
            TimePlayed = 0;
            CurrentTime = Authority.GetStartingTime();
        }
    }
}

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
        // The moves not yet taken back, newest last, each with the change it made to Score.
        private readonly List<(CardAction Action, int Score)> _undoList = new List<(CardAction, int)>();
        private double _playedTime;
        private bool _gameOver;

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
            _undoList.Clear();
            _gameOver = false;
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
            _playedTime = 0;
            CurrentTime = Authority.GetStartingTime();
        }

        /// <summary>
        /// Plays an action if the authority allows it. A lone UNDO takes back the newest move not
        /// yet taken back. Returns whether the action ran.
        /// </summary>
        virtual public bool RunAction(CardAction action, bool triggerTips = false)
        {
            if (!Authority.IsActionAllowed(action, triggerTips))
            {
                return false;
            }

            if (action.IsNoop())
            {
                return true;
            }

            if (action.Ops.Count == 1 && action.Ops[0].Opcode == CardOp.Op.UNDO)
            {
                if (_undoList.Count == 0)
                {
                    return false;
                }

                (CardAction move, int score) = _undoList[_undoList.Count - 1];
                _undoList.RemoveAt(_undoList.Count - 1);
                for (int i = move.Ops.Count - 1; i >= 0; --i)
                {
                    move.Ops[i].Run(true);
                }
                Score -= score;
                _actionList.Add(action);
                Authority.OnRunAction(move, true, triggerTips);
                if (move.Tag != 0)
                {
                    Authority.OnRunSpecialAction(move.Tag, true);
                }
                return true;
            }

            foreach (CardOp op in action.Ops)
            {
                op.Run(false);
            }
            // Scored after the ops: the Waste to Stock move is tagged by finding the Waste empty.
            int oldScore = Score;
            Score = Math.Clamp(Score + Authority.GetScoreForAction(action), Authority.GetMinScore(), Authority.GetMaxScore());
            _undoList.Add((action, Score - oldScore));
            _actionList.Add(action);
            Authority.OnRunAction(action, false, triggerTips);
            if (action.Tag != 0)
            {
                Authority.OnRunSpecialAction(action.Tag, false);
            }

            if (!_gameOver && Authority.IsGameWon())
            {
                _gameOver = true;
                // The moves not taken back are the action list without each UNDO and the move it took back.
                Authority.OnGameOver(new List<CardAction>(_actionList), _undoList.ConvertAll(entry => entry.Action));
            }
            return true;
        }

        /// <summary>
        /// The host's clock: advances TimePlayed and CurrentTime in whole seconds.
        /// </summary>
        virtual public void Tick(double seconds)
        {
            _playedTime += seconds;
            long passed = (long)_playedTime - TimePlayed;
            TimePlayed += passed;
            CurrentTime += passed;
            Authority.Tick(_playedTime);
        }
    }
}

/*
 * Implements the Klondike rules on top of a card Supply. Setup registers the stock, waste, four
 * foundations and seven tableau columns, each column paired with a face-down pile, and Deal
 * shuffles the root pile and runs a text deal script that fills them. During play, IsActionAllowed
 * checks each proposed action by its source and destination pile types, GetScoreForAction prices
 * it and may tag a waste recycle, and OnRunAction and OnRunSpecialAction update the waste-run, Ice
 * Castle and pass counters that the rules and hints read back. GetHint and CurrentMoveState share
 * one hint search and the _lastHint cursor. Setup must run before Reset or Deal, because both read
 * the Stock pile it creates. GenerateDealData turns the current layout back into a seed and a deal
 * script.
 */
using System;
using System.Collections.Generic;
using Torrarex.CardLogic;

namespace Torrarex.Solitaire.Klondike
{
    //-------------------------------------------------------------------------------------------------
    //-------------------------------------------------------------------------------------------------
    public class KlondikeAuthority : IGameAuthority
    {
        /// <summary>
        /// Values of the "Scoring" option; each is compared against
        /// CardSupply.GetOption("Scoring"). STANDARD also selects unlimited recycling of the waste
        /// through IsNumDecksLimited, and every other value limits it.
        /// </summary>
        public const string STANDARD         = "STANDARD";
        public const string LAS_VEGAS        = "LASVEGAS";
        public const string LAS_VEGAS_CUMULATIVE = "LASVEGASCUMULATIVE";

        /// <summary>
        /// Raised by the rule checks only when their triggerTips argument is true, and by
        /// TriggerTip.
        /// </summary>
        public event OnTipEventHandler          OnTip;
        public event OnBonusEffectEventHandler  OnBonusEffect;

        /// <summary>
        /// Counted up by OnRunSpecialAction when an action tagged TagPassThroughDeck runs. Under
        /// non-standard scoring, IsActionAllowed and the hint search allow a waste-to-stock recycle
        /// only while this is below 2, which gives two recycles.
        /// </summary>
        public int                              PassesThroughDeck        { get; private set; }
        /// <summary>
        /// Set by OnRunAction when a King lands on a foundation and the moves found by
        /// FindLastNotUndoAction also ended on that foundation; only Reset clears it.
        /// </summary>
        public bool                            CompletedIceCastle        { get; private set; }
        /// <summary>
        /// Largest value _currentCardsUsedFromWaste has reached; only Reset clears it, Deal does
        /// not.
        /// </summary>
        public int                             MaxCardsUsedFromWaste     { get; private set; }

        /// <summary>
        /// Length of the current run of plays from the waste to a foundation or tableau. Any other
        /// MOVE action sets it back to 0.
        /// </summary>
        private int _currentCardsUsedFromWaste;
        /// <summary>
        /// Stock count seen by the previous CurrentMoveState call. Comparing it with the current
        /// count detects the call on which the stock has just run out.
        /// </summary>
        private int _lastStockCount;
        /// <summary>
        /// True once any hint that involves neither the stock nor a recycle has been found since
        /// the stock last ran out. CurrentMoveState reports a pass with no such hint as having no
        /// useful moves left.
        /// </summary>
        private bool _availableMovesSinceLastPassThroughDeck;

        /// <summary>
        /// Script that Deal runs; ForceDealScript replaces it, and passing null there restores the
        /// default.
        /// </summary>
        protected string DealScript = DefaultDealScript;
        /// <summary>
        /// Hint returned by the last cycling call of GetHintInternal, used to step on to the next
        /// hint on the following call.
        /// </summary>
        private CardOp _lastHint;

        public event OnAuthorityDealEventHanlder OnDealEvent;

        /// <summary>
        /// Moves all 52 cards from Root into Stock, then deals seven rounds. Round k puts one
        /// face-up card on Tableau k and one card on each FaceDown pile to its right. FaceDown k
        /// therefore ends with k cards (FaceDown0 with none), so 7 + 21 = 28 cards are dealt and 24
        /// stay in Stock.
        /// </summary>
        private const string DefaultDealScript = "BEGIN MOVE Root Stock 52 MOVE Stock Tableau0 1 MOVE Stock FaceDown1 1 MOVE Stock FaceDown2 1 MOVE Stock FaceDown3 1 MOVE Stock FaceDown4 1 MOVE Stock FaceDown5 1 MOVE Stock FaceDown6 1 MOVE Stock Tableau1 1 MOVE Stock FaceDown2 1 MOVE Stock FaceDown3 1 MOVE Stock FaceDown4 1 MOVE Stock FaceDown5 1 MOVE Stock FaceDown6 1 MOVE Stock Tableau2 1 MOVE Stock FaceDown3 1 MOVE Stock FaceDown4 1 MOVE Stock FaceDown5 1 MOVE Stock FaceDown6 1 MOVE Stock Tableau3 1 MOVE Stock FaceDown4 1 MOVE Stock FaceDown5 1 MOVE Stock FaceDown6 1 MOVE Stock Tableau4 1 MOVE Stock FaceDown5 1 MOVE Stock FaceDown6 1 MOVE Stock Tableau5 1 MOVE Stock FaceDown6 1 MOVE Stock Tableau6 1 END";
        /// <summary>
        /// Pile type names. The rules compare Pile.Type against them, and the hint and deal-data
        /// code append an index to build pile names, so Tableau + 3 gives "Tableau3".
        /// </summary>
        private const string              Tableau    = "Tableau";
        private const string             Foundation  = "Foundation";
        private const string                  Stock  = "Stock";
        private const string                  Waste  = "Waste";
        private const string               Facedown  = "FaceDown";
        /// <summary>
        /// Bit ORed into CardAction.Tag by GetScoreForAction and tested by OnRunSpecialAction to
        /// count a pass through the deck.
        /// </summary>
        private const int        TagPassThroughDeck  = 1;

        public Supply    CardSupply { get; private set; }
        //-------------------------------------------------------------------------------------------------
        public KlondikeAuthority()
        {
            // The supply is given a back-reference to this authority.
            CardSupply = new Supply("Klondike") { Authority = this };
        }

        //-------------------------------------------------------------------------------------------------
        virtual public bool IsChallenge
        {
            // Plain Klondike reports no challenge mode; the property is virtual so a subclass can
            // override it.
            get { return false; }
        }

        //-------------------------------------------------------------------------------------------------
        public int MAX_DEALS
        {
            // Fixed at 0 here, matching NumDealsLeft.
            get { return 0; }
        }

        //-------------------------------------------------------------------------------------------------
        public void Setup()
        {
            // Each AddPile call takes a name and a type. Names are what GetPile and the deal
            // scripts use, and types are what the move rules compare. A FaceDown pile holds a
            // column's hidden cards, and the Tableau pile with the same index holds its face-up
            // cards.
            CardSupply.AddPile(Stock, Stock);
            CardSupply.AddPile(Waste, Waste);
            CardSupply.AddPile("Foundation0", Foundation);
            CardSupply.AddPile("Foundation1", Foundation);
            CardSupply.AddPile("Foundation2", Foundation);
            CardSupply.AddPile("Foundation3", Foundation);
            CardSupply.AddPile("FaceDown0", Facedown);
            CardSupply.AddPile("Tableau0", Tableau);
            CardSupply.AddPile("FaceDown1", Facedown);
            CardSupply.AddPile("Tableau1", Tableau);
            CardSupply.AddPile("FaceDown2", Facedown);
            CardSupply.AddPile("Tableau2", Tableau);
            CardSupply.AddPile("FaceDown3", Facedown);
            CardSupply.AddPile("Tableau3", Tableau);
            CardSupply.AddPile("FaceDown4", Facedown);
            CardSupply.AddPile("Tableau4", Tableau);
            CardSupply.AddPile("FaceDown5", Facedown);
            CardSupply.AddPile("Tableau5", Tableau);
            CardSupply.AddPile("FaceDown6", Facedown);
            CardSupply.AddPile("Tableau6", Tableau);

            CardSupply.CreateCards(1, 4, 0);
        }

        //-------------------------------------------------------------------------------------------------
        virtual public void Reset()
        {
            // Clears every per-game counter, including the Ice Castle flag and the waste-run
            // maximum that Deal leaves alone. It reads the Stock pile, so Setup must have run
            // first.
            CompletedIceCastle = false;
            PassesThroughDeck = 0;
            MaxCardsUsedFromWaste = 0;
            _currentCardsUsedFromWaste = 0;
            _lastStockCount = CardSupply.GetPile(Stock).Count;
            // Starting true means the first time the stock runs out is not reported as a pass
            // without useful moves.
            _availableMovesSinceLastPassThroughDeck = true;
        }

        public int BoardsCompleted ()
        {
            // Returns a fixed -1; no boards are counted in this game.
            return -1;
        }

        public int NumDealsLeft ()
        {
            // Returns a fixed 0.
            return 0;
        }

        //-------------------------------------------------------------------------------------------------
        virtual public bool Deal()
        {
            // Steps run in order: prepare the supply, start the shuffle animation if an animator
            // exists, shuffle the root pile, notify, run the deal script, start the game, then
            // reset pass tracking. Any exception returns false, and steps already done are not
            // undone.
            try
            {
                CardSupply.PrepareGame();
                if (CardSupply.CardAnimator != null)
                {
                    CardSupply.CardAnimator.BeginShuffleAnimation();
                }
                // The seed returned by Shuffle is written back into DeckSeed.
                CardSupply.DeckSeed = CardSupply.RootPile.Shuffle(CardSupply.DeckSeed);
                CardSupply.OnShuffleCards();

                CardAction.RunActions(CardSupply, DealScript);
                
                CardSupply.StartGame();

                // The pass counter and the stock baseline are reset here after dealing;
                // MaxCardsUsedFromWaste and CompletedIceCastle are reset only by Reset.
                PassesThroughDeck = 0;
                _lastStockCount = CardSupply.GetPile(Stock).Count;
                _availableMovesSinceLastPassThroughDeck = true;
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        //-------------------------------------------------------------------------------------------------
        public void Tick(double playedTime)
        {
        }

        //------------------------------------------------------------------------------------------------- 
        bool FoundationCanTakeCard(Pile foundation, Card card)
        {
            // Overload for hint searches, which raise no tips.
            return FoundationCanTakeCard(foundation, card, false);
        }

        //-------------------------------------------------------------------------------------------------
        bool FoundationCanTakeCard(Pile foundation, Card card, bool triggerTips)
        {
            // Null piles or cards and cards with no value are rejected, and no tip is raised for
            // them.
            if (foundation == null || card == null)
            {
                return false;
            }

            if (card.Value == CardValue.None)
            {
                return false;
            }

            // An empty foundation accepts only an Ace. For example, an empty foundation rejects a
            // 2 of clubs and, with tips on, raises Tips_FoundationPile.
            if (foundation.Empty)
            {
                // Take any Ace
                if (card.Value == CardValue.Ace)
                {
                    return true;
                }

                if (triggerTips)
                {
                    if (OnTip != null)
                    {
                        OnTip(this, new TipEventArgs("Tips_FoundationPile"));
                    }
                }
                return false;
            }

            // A non-empty foundation accepts the same suit exactly one rank higher. A top card of
            // 4 of hearts accepts only the 5 of hearts; a 5 of spades or a 6 of hearts falls
            // through to the tip and false.
            if (!foundation.Empty &&
                card.Suit == foundation.Top.Suit &&
                card.ValueNum == foundation.Top.ValueNum + 1 &&
                card.Suit != CardSuit.None)
            {
                return true;
            }

            if (triggerTips)
            {
                if (OnTip != null)
                {
                    OnTip(this, new TipEventArgs("Tips_FoundationPile"));
                }
            }
            return false;
        }

        //------------------------------------------------------------------------------------------------- 
        private bool TableauCanTakeCard(Pile tableau, Card card)
        {
            // Overload for hint searches, which raise no tips.
            return TableauCanTakeCard(tableau, card, false);
        }

        //-------------------------------------------------------------------------------------------------
        private bool TableauCanTakeCard(Pile tableau, Card card, bool triggerTips)
        {
            // Null arguments and cards with no value are rejected without a tip.
            if (tableau == null || card == null)
            {
                return false;
            }

            if (card.Value == CardValue.None)
            {
                return false;
            }

            // An empty tableau accepts only a King.
            if (tableau.Empty)
            {
                // Take any King
                if (card.Value == CardValue.King)
                {
                    return true;
                }

                if (triggerTips)
                {
                    if (OnTip != null)
                    {
                        OnTip(this, new TipEventArgs("Tips_Klondike_EmptyPile"));
                    }
                }
                return false;
            }

            // The color check comes before the rank check, so a same-color card one rank lower
            // raises Tips_SameColor and not Tips_OutOfOrder.
            if (card.Color == tableau.Top.Color)
            {
                if (triggerTips)
                {
                    if (OnTip != null)
                    {
                        OnTip(this, new TipEventArgs("Tips_SameColor"));
                    }
                }
                return false;
            }

            // The card must be exactly one rank below the top. For example, a black 8 on top
            // accepts a red 7 and rejects a red 6 with Tips_OutOfOrder.
            if (card.ValueNum != tableau.Top.ValueNum - 1)
            {
                if (triggerTips)
                {
                    if (OnTip != null)
                    {
                        OnTip(this, new TipEventArgs("Tips_OutOfOrder"));
                    }
                }
                return false;
            }

            // If both colors are None, the same-color check above has already returned false. If
            // only one is None, the card can pass both checks and is rejected here without any
            // tip.
            if (card.Color != CardColor.None && tableau.Top.Color != CardColor.None)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Maps a tableau to its paired face-down pile by exact name. Any name outside Tableau0 to
        /// Tableau6 gives null, and the tableau move rules then reject the action because they
        /// require a non-null face-down pile.
        /// </summary>
        public Pile FaceDownForTableau(Pile tableau)
        {
            if (tableau == null)
            {
                return null;
            }

            if (tableau.Name == "Tableau0")
            {
                return tableau.Supply.GetPile("FaceDown0");
            }

            if (tableau.Name == "Tableau1")
            {
                return tableau.Supply.GetPile("FaceDown1");
            }

            if (tableau.Name == "Tableau2")
            {
                return tableau.Supply.GetPile("FaceDown2");
            }

            if (tableau.Name == "Tableau3")
            {
                return tableau.Supply.GetPile("FaceDown3");
            }

            if (tableau.Name == "Tableau4")
            {
                return tableau.Supply.GetPile("FaceDown4");
            }

            if (tableau.Name == "Tableau5")
            {
                return tableau.Supply.GetPile("FaceDown5");
            }

            if (tableau.Name == "Tableau6")
            {
                return tableau.Supply.GetPile("FaceDown6");
            }

            return null;
        }

        //-------------------------------------------------------------------------------------------------
        public bool IsActionAllowed(CardAction action, bool triggerTips)
        {
            // An action with no ops is refused. A single UNDO, any no-op action and a single
            // MOVE_CARD are accepted without further checks. MOVE actions are judged below by
            // source and destination pile type, and every other shape falls through to false.
            if (action == null || action.Ops == null || action.Ops.Count == 0)
            {
                return false;
            }

            CardOp op = action.Ops[0];
            if (action.Ops.Count == 1 && op.Opcode == CardOp.Op.UNDO)
            {
                return true;
            }
            
            if (action.IsNoop())
            {
                return true;
            }

            if (action.Ops.Count == 1 && op.Opcode == CardOp.Op.MOVE_CARD)
            {
                return true;
            }

            if (op.Opcode == CardOp.Op.MOVE)
            {
                Pile srcPile = op.GetPile(CardOp.eMoveParams.SRC_PILE);
                Pile destPile = op.GetPile(CardOp.eMoveParams.DEST_PILE);
                // For moves between tableau and foundation piles the count is positive. The stock
                // and waste branches expect a negative count whose magnitude is the number of
                // cards moved.
                int num = op.GetNumber(CardOp.eMoveParams.NUM_CARDS);

                if (action.Ops.Count == 1)
                {
                    if (srcPile == null || destPile == null)
                    {
                        return false;
                    }

                    // NthFromTop(num) is the deepest card being moved, and it is the one checked
                    // against the destination. A single-op move is allowed only if the face-down
                    // pile is empty or some face-up cards stay behind. For example, with 3 face-up
                    // cards over 2 face-down ones, num = 2 is allowed here, while num = 3 needs
                    // the two-op form below that also turns a card up.
                    if (srcPile.Type == Tableau && destPile.Type == Tableau)
                    {
                        // The tableau is empty if we move all the cards AND the Facedown pile is empty too.
                        Pile fd = FaceDownForTableau(srcPile);
                        if (num > 0 && srcPile.Count >= num &&
                            fd != null &&
                           ((fd.Empty) || (srcPile.Count > num)) &&
                           TableauCanTakeCard(destPile, srcPile.NthFromTop(num), triggerTips))
                        {
                            return true;
                        }
                    }
                    else if (srcPile.Type == Tableau && destPile.Type == Foundation)
                    {
                        // The tableau is empty if we move all the cards AND the Facedown pile is empty too.
                        Pile fd = FaceDownForTableau(srcPile);
                        // Only the top card can go to a foundation, and the same rule about
                        // uncovering a face-down card applies as for tableau moves.
                        if (num == 1 && !srcPile.Empty &&
                            fd != null &&
                           (fd.Empty || srcPile.Count > 1) &&
                            FoundationCanTakeCard(destPile, srcPile.Top, triggerTips))
                        {
                            return true;
                        }
                    }
                    else if (srcPile.Type == Foundation && destPile.Type == Tableau)
                    {
                        // Taking a card back from a foundation is allowed when the tableau accepts
                        // it.
                        if (num == 1 && !srcPile.Empty &&
                           TableauCanTakeCard(destPile, srcPile.Top, triggerTips))
                        {
                            return true;
                        }
                    }
                    else if (srcPile.Type == Foundation && destPile.Type == Foundation)
                    {
                        //NOTE this would never happen unless extra actions were added, this is just extra protection that 
                        //two foundations cant be swapped
                        if (num == 1 && srcPile.Top.Value == CardValue.Ace && destPile.Empty)
                        {
                            return true;
                        }
                    }
                    else if (srcPile.Type == Stock && destPile.Type == Waste)
                    {
                        // Draw is read as an integer with int.Parse. A full draw of Draw cards
                        // needs at least that many in the stock. A short draw is allowed only when
                        // it takes exactly the rest of the stock. With Draw = 3, a stock of 5
                        // allows -3, and a stock of 2 allows only -2.
                        int drawSize = int.Parse(CardSupply.GetOption("Draw"));
                        if (num < 0 && ((-num == drawSize && srcPile.Count >= -num) || (-num < drawSize && srcPile.Count == -num)) && !srcPile.Empty)
                        {
                            return true;
                        }
                    }
                    else if (srcPile.Type == Waste && destPile.Type == Stock)
                    {
                        // A recycle must move the whole waste (num equals minus its count) into an
                        // empty stock. Under STANDARD scoring recycles are unlimited; otherwise
                        // they are allowed while PassesThroughDeck is 0 or 1.
                        bool isUnlimitedDraw = !IsNumDecksLimited() || PassesThroughDeck < 2;
                        if (num < 0 && destPile.Empty && srcPile.Count == -num && isUnlimitedDraw)
                        {
                            return true;
                        }
                    }
                    else if (srcPile.Type == Waste && destPile.Type == Tableau)
                    {
                        // Only the waste's top card can be played, to a tableau or a foundation.
                        if (num == 1 && !srcPile.Empty &&
                           TableauCanTakeCard(destPile, srcPile.Top, triggerTips))
                        {
                            return true;
                        }
                    }
                    else if (srcPile.Type == Waste && destPile.Type == Foundation)
                    {
                        if (num == 1 && !srcPile.Empty &&
                           FoundationCanTakeCard(destPile, srcPile.Top, triggerTips))
                        {
                            return true;
                        }
                    }
                }
                else if (action.Ops.Count == 2)
                {
                    // The two-op form pairs a move that takes a column's whole face-up stack with
                    // a second MOVE of one card from the column's own face-down pile back onto
                    // that column. This is how a hidden card is turned up.
                    CardOp op2 = action.Ops[1];
                    if (op2.Opcode == CardOp.Op.MOVE)
                    {
                        Pile srcPile2 = op2.GetPile(CardOp.eMoveParams.SRC_PILE);
                        Pile destPile2 = op2.GetPile(CardOp.eMoveParams.DEST_PILE);
                        int num2 = op2.GetNumber(CardOp.eMoveParams.NUM_CARDS);

                        if (srcPile == null || destPile == null)
                        {
                            return false;
                        }

                        if (srcPile.Type == Tableau && destPile.Type == Tableau && srcPile2.Type == Facedown && destPile2 == srcPile)
                        {
                            // If we flip a FaceDown card we move all cards up to the flipped card first
                            Pile fd = FaceDownForTableau(srcPile);
                            // srcPile.Count == num requires every face-up card to move, and
                            // !fd.Empty requires a card to be there to turn up.
                            if (num > 0 && num2 == 1 && fd != null && fd == srcPile2 && !fd.Empty && srcPile.Count == num &&
                                TableauCanTakeCard(destPile, srcPile.NthFromTop(num), triggerTips))
                            {
                                return true;
                            }
                        }
                        else if (srcPile.Type == Tableau && destPile.Type == Foundation && srcPile2.Type == Facedown && destPile2 == srcPile)
                        {
                            Pile fd = FaceDownForTableau(srcPile);
                            // The foundation version of the same pair allows it only when the
                            // column holds a single face-up card.
                            if (num == 1 && num2 == 1 && fd != null && fd == srcPile2 && !fd.Empty && srcPile.Count == 1 &&
                                FoundationCanTakeCard(destPile, srcPile.Top, triggerTips))
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        //-------------------------------------------------------------------------------------------------
        public bool CanAutoSolve()
        {
            // True only when all seven face-down piles, the stock and the waste are empty, so
            // every remaining card is face up in the tableau.
            if (CardSupply.GetPile("FaceDown0").Empty &&
                CardSupply.GetPile("FaceDown1").Empty &&
                CardSupply.GetPile("FaceDown2").Empty &&
                CardSupply.GetPile("FaceDown3").Empty &&
                CardSupply.GetPile("FaceDown4").Empty &&
                CardSupply.GetPile("FaceDown5").Empty &&
                CardSupply.GetPile("FaceDown6").Empty &&
                CardSupply.GetPile(Stock).Empty &&
                CardSupply.GetPile(Waste).Empty)
            {
                return true;
            }
            return false;
        }

        public bool CanKeyboardFocusCard(Card card)
        {
            // Keyboard focus uses the same rule as picking a card up.
            return CanPickupCard(card);
        }

        //-------------------------------------------------------------------------------------------------
        public bool CanPickupCard(Card card)
        {
            // Can't pick up if a completion animation is taking place
            if (CardSupply.WaitingForBlockingAnimation)
            {
                return false;
            }

            // Can't pick up if there is an animation.
            if (CardSupply.WaitingForAnimation)
            {
                return false;
            }

            // If card is tableau we can pick it up (any cards on top will move with it)
            if (card.Pile.Type == Tableau)
            {
                return true;
            }

            // If card is on top of waste we can pick card up
            if (card.Pile.Type == Waste &&
                card.Pile.GetCardPosFromEnd(card) == 1)
            {
                return true;
            }

            if (card.Pile.Type == Foundation &&
                card.Pile.GetCardPosFromEnd(card) == 1)
            {
                return true;
            }

            return false;
        }

        //-------------------------------------------------------------------------------------------------
        public bool CanAcceptCards(Pile pile)
        {
            // Only foundations and tableaus are drop targets; whether a particular drop is legal
            // is decided by IsActionAllowed.
            if (pile.Type == Foundation || pile.Type == Tableau)
            {
                return true;
            }
            return false;
        }

        //-------------------------------------------------------------------------------------------------
        virtual public int GetScoreForAction(CardAction action)
        {
            // Empty actions and single UNDOs score 0. Only the first op's pile types choose the
            // score; a second op (the face-down flip) only adds a bonus in the cases below.
            if (action == null || action.Ops == null || action.Ops.Count == 0)
            {
                return 0;
            }

            CardOp op = action.Ops[0];
            if (action.Ops.Count == 1 && op.Opcode == CardOp.Op.UNDO)
            {
                return 0;
            }
            
            int score = 0;



            if (op.Opcode == CardOp.Op.MOVE)
            {
                Pile srcPile = op.GetPile(CardOp.eMoveParams.SRC_PILE);
                Pile destPile = op.GetPile(CardOp.eMoveParams.DEST_PILE);

                // STANDARD scores waste to tableau 5, waste to foundation 10, tableau to
                // foundation 10 and foundation to tableau -10, and adds 5 for a flip. Any other
                // scoring option gives 5, 5 and -5 for the last three and 0 for waste to tableau,
                // with no flip bonus.
                bool standardScoring = CardSupply.GetOption("Scoring") == STANDARD;
                
                if (srcPile == null || destPile == null)
                {
                    return 0;
                }

                if (srcPile.Type == Waste && destPile.Type == Tableau)
                {
                    // Move card from waste to tableau (5 scoring)
                    if (standardScoring)
                        score = 5;
                }
                else if (srcPile.Type == Waste && destPile.Type == Foundation)
                {
                    // Move card from waste to foundation (10 scoring)
                    score = standardScoring ? 10 : 5;
                }
                else if (srcPile.Type == Tableau && destPile.Type == Foundation)
                {
                    // Move card from tableau to foundation (10 scoring)
                    if (standardScoring)
                    {
                        score = 10;
                        if (action.Ops.Count == 2)
                        {
                            // With two ops the second one turned up a face-down card, so a
                            // standard tableau-to-foundation play earns 15 in total.
                            score += 5;
                        }
                    } 
                    else
                    {
                        score = 5;
                    }
                }
                else if (srcPile.Type == Tableau && destPile.Type == Tableau)
                {
                    // Move card from tableau to tableau (0 scoring)
                    if (standardScoring)
                    {
                        score = 0;
                        // Turn over card from tableau pile when moving (5 scoring)
                        if (action.Ops.Count == 2)
                        {
                            score += 5;
                        }
                    }
                }
                else if (srcPile.Type == Foundation && destPile.Type == Tableau)
                {
                    // Take card from foundation (-10 scoring)
                    if (standardScoring) 
                    {
                        score = -10;
                    } 
                    else
                    {
                        score = -5;
                    }
                }
                else if (srcPile.Type == Waste && srcPile.Count == 0)
                {
                    // this is a Waste to Stock move and it denotes that the player
                    // has passed through the deck again
                    action.Tag |= TagPassThroughDeck;
                }
            }

            return score;
        }

        //-------------------------------------------------------------------------------------------------
        virtual public int GetScoreForTimer(long currTimer, long prevTimer)
        {
            // A missing or unparsable KlondikeTimer option leaves timerOn false, so the result is
            // 0.
            bool.TryParse(CardSupply.GetOption("KlondikeTimer"), out bool timerOn);

            if (timerOn && CardSupply.GetOption("Scoring") == STANDARD)
            {
                // The divisor is at least 1. For example, a CurrentTime of 350 gives 700000 / 350
                // = 2000.
                return (int)(700000 / Math.Max(1, CardSupply.CurrentTime));
            }

            return 0;
        }

        //-------------------------------------------------------------------------------------------------
        public int GetBonusScore(long finalTimer)
        {
            bool.TryParse(CardSupply.GetOption("KlondikeTimer"), out bool timerOn);

            // The bonus applies only in standard scoring, when the timer option parses as true and
            // more than 30 units were played. Otherwise the result is 0.
            if (timerOn && finalTimer > 30 && CardSupply.GetOption("Scoring") == STANDARD)
            {
                // For example, 700 units played gives 700000 / 700 = 1000. OnGameOver passes
                // TimePlayed as finalTimer, so the same value gates and divides.
                return (int)(700000 / Math.Max(1, CardSupply.TimePlayed));
            }

            return 0;
        }

        //-------------------------------------------------------------------------------------------------
        public int GetMaxScore()
        {
            // No upper limit is placed on the score.
            return Int32.MaxValue;
        }

        //-------------------------------------------------------------------------------------------------
        public int GetMinScore()
        {
            // An unrecognized scoring option falls to default and keeps the minimum at 0, the same
            // as STANDARD.
            int minScore = 0;

            switch(CardSupply.GetOption("Scoring"))
            {
                case STANDARD:
                    minScore = 0;
                    break;

                case LAS_VEGAS:
                    // Las Vegas cannot go below its starting score of -52.
                    minScore = -52;  
                    break;

                case LAS_VEGAS_CUMULATIVE:
                    // The cumulative mode has no practical lower limit.
                    minScore = int.MinValue;
                    break;

                default:
                    break;
            }
            return minScore;
        }

        //-------------------------------------------------------------------------------------------------
        public int GetStartingScore()
        {
            int startScore = 0;
            switch (CardSupply.GetOption("Scoring"))
            {
                case STANDARD:
                    // Standard games and any unrecognized option start at 0.
                    return 0;
                
                case LAS_VEGAS:
                    startScore = -52;
                    break;

                case LAS_VEGAS_CUMULATIVE:
                    // Continues from the score that OnGameOver stored at the end of the previous
                    // cumulative game.
                    startScore = Supply.CumulativeScore;
                    break;

                default:
                    break;

            }
            return startScore;
        }

        //-------------------------------------------------------------------------------------------------
        virtual public int GetStartingTime()
        {
            return 0;
        }

        //-------------------------------------------------------------------------------------------------
        virtual public bool IsGameWon()
        {
            // While an animation is running, a win is not reported. CheckWin is virtual so a
            // subclass can change the win condition.
            if (CardSupply.WaitingForAnimation)
            {
                return false;
            }

            return CheckWin();
        }

        //-------------------------------------------------------------------------------------------------
        virtual protected bool CheckWin()
        {
            // The game is won when all four foundations are full.
            if (GetCompletedStacks() == 4)
            {
                return true;
            }
            return false;
        }

        //-------------------------------------------------------------------------------------------------
        public int GetCompletedStacks()
        {
            // Counts foundations holding exactly 13 cards. Suit and order are not checked here;
            // the foundation rule already lets only ascending cards of one suit reach a
            // foundation.
            int count = 0;
            if (CardSupply.GetPile("Foundation0").Count == 13)
            {
                count++;
            }
            if (CardSupply.GetPile("Foundation1").Count == 13)
            {
                count++;
            }
            if (CardSupply.GetPile("Foundation2").Count == 13)
            {
                count++;
            }
            if (CardSupply.GetPile("Foundation3").Count == 13)
            {
                count++;
            }
            return count;
        }

        //-------------------------------------------------------------------------------------------------
        virtual public CardOp GetHint(bool cycle = false)
        {
            // Without cycling this returns the first hint of the highest-priority category that
            // has one. With cycling it steps through every hint, one per call.
            return GetHintInternal(cycle: cycle);
        }

        private CardOp GetHintInternal(bool cycle = false)
        {
            // Categories in priority order are tableau to foundation, waste to foundation, whole
            // face-up stack to another tableau, waste to tableau, stock draw or recycle, and moves
            // that uncover the next foundation card. Without cycle the method returns as soon as a
            // category adds a hint; with cycle it collects all of them.
            List<CardOp> hints = new List<CardOp>();

            // Move from tableau to foundation
            Pile tableau, foundation;
            for (int i = 0; i < 7; ++i)
            {
                tableau = CardSupply.GetPile(Tableau + i);
                if (!tableau.Empty)
                {
                    for (int f = 0; f < 4; ++f)
                    {
                        foundation = CardSupply.GetPile(Foundation + f);
                        if (FoundationCanTakeCard(foundation, tableau.Top))
                        {
                            CardOp op = new CardOp(CardSupply);
                            // Hints are built by parsing the same "MOVE source destination count"
                            // words the deal scripts use.
                            op.Parse(new string[] { "MOVE", tableau.Name, foundation.Name, "1" }, 0);
                            hints.Add(op);
                        }
                    }
                }
            }

            if (!cycle && hints.Count > 0)
            {
                return hints[0];
            }

            // Move from waste to foundation (Check this before tableau to tableau so multiple waste to foundation moves happen in a row - more interesting)
            Pile waste = CardSupply.GetPile(Waste);
            for (int f = 0; f < 4; ++f)
            {
                foundation = CardSupply.GetPile(Foundation + f);
                // When the waste is empty its Top is passed as the card, and the foundation rule
                // returns false for a null card, so no hint is added.
                if (FoundationCanTakeCard(foundation, waste.Top))
                {
                    CardOp op = new CardOp(CardSupply);
                    op.Parse(new string[] { "MOVE", waste.Name, foundation.Name, "1" }, 0);
                    hints.Add(op);
                }
            }

            if (!cycle && hints.Count > 0)
            {
                return hints[0];
            }

            // Move from tableau to tableau
            for (int t = 0; t < 7; ++t)
            {
                Pile tabToProcess = CardSupply.GetPile(Tableau + t);
                if (!tabToProcess.Empty)
                {
                    // Skips a column whose face-up stack starts with a King and has nothing face
                    // down under it. Only an empty tableau accepts a King, so moving it would
                    // shift the whole column to another empty spot without uncovering anything.
                    if (tabToProcess.Bottom.Value != CardValue.King ||
                        !CardSupply.GetPile(Facedown + t).Empty)
                    {
                        for (int d = 0; d < 7; ++d)
                        {
                            if (t != d)
                            {
                                tableau = CardSupply.GetPile(Tableau + d);
                                if (TableauCanTakeCard(tableau, tabToProcess.Bottom))
                                {
                                    CardOp op = new CardOp(CardSupply);
                                    // Bottom is the deepest face-up card, and the count is the
                                    // whole pile, so these hints move the entire face-up stack.
                                    op.Parse(new string[] { "MOVE", tabToProcess.Name, tableau.Name, tabToProcess.Count.ToString() }, 0);
                                    hints.Add(op);
                                }
                            }
                        }
                    }
                }
            }

            if (!cycle && hints.Count > 0)
            {
                return hints[0];
            }

            // Move from waste to tableau
            for (int d = 0; d < 7; ++d)
            {
                Pile tabToProcess = CardSupply.GetPile(Tableau + d);
                if (TableauCanTakeCard(tabToProcess, waste.Top))
                {
                    CardOp op = new CardOp(CardSupply);
                    op.Parse(new string[] { "MOVE", waste.Name, tabToProcess.Name, "1" }, 0);
                    hints.Add(op);
                }
            }

            if (!cycle && hints.Count > 0)
            {
                return hints[0];
            }

            // Move from stock to waste
            if (CardSupply.GetPile(Stock).Count > 0)
            {
                CardOp op = new CardOp(CardSupply);
                // A draw is encoded as MOVE Stock Stock 1, and so is the recycle below, so the op
                // alone does not tell them apart.
                op.Parse(new string[] { "MOVE", Stock, Stock, "1" }, 0);
                hints.Add(op);
            }
            else if (CardSupply.GetPile(Waste).Count > 0)
            {
                // Move from waste to stock (re-shuffle)
                // Check Klondike rules for number of times you can go through the deck
                if (!IsNumDecksLimited() || PassesThroughDeck < 2)
                // if this is a game which counts the re-shuffles we need to check PassesThroughDeck
                {
                    CardOp op = new CardOp(CardSupply);
                    op.Parse(new string[] { "MOVE", Stock, Stock, "1" }, 0);
                    hints.Add(op);
                }
            }

            if (!cycle && hints.Count > 0)
            {
                return hints[0];
            }

            // Auto complete decks
            for (int i = 0; i < 4; ++i)
            {
                Pile foundStack = CardSupply.GetPile(Foundation + i);
                if (foundStack != null && !foundStack.Empty)
                {
                    bool foundNext = false;
                    CardValue cv = foundStack.Top.Value + 1;
                    CardSuit cs = foundStack.Top.Suit;
                    for (int tab = 0; tab < 7 && !foundNext; ++tab)
                    {
                        tableau = CardSupply.GetPile(Tableau + tab);
                        for (int card = 1; card <= tableau.Count && !foundNext; ++card)
                        {
                            Card c = tableau.NthFromTop(card);
                            if (c.Value == cv && c.Suit == cs)
                            {
                                Card supportCard = tableau.NthFromTop(card - 1);
                                // The search for this foundation stops at the first match, even if
                                // no destination accepts the cards above it.
                                foundNext = true;
                                // Find a home for this group of cards
                                for (int dest = 0; dest < 7; ++dest)
                                {
                                    Pile destPile = CardSupply.GetPile(Tableau + dest);
                                    if (TableauCanTakeCard(destPile, supportCard))
                                    {
                                        CardOp op = new CardOp(CardSupply);
                                        op.Parse(new string[] { "MOVE", tableau.Name, destPile.Name, (card - 1).ToString() }, 0);
                                        hints.Add(op);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            if (!cycle && hints.Count > 0)
            {
                return hints[0];
            }

            // We have moves but don't want a full cycle so return the first one
            // or if cycle is true we loop through available hints
            if (hints.Count > 0)
            {
                if (!cycle)
                {
                    return hints[0];
                }
                else
                {
                    // Finds the previous hint with Equals and returns the next one. If the
                    // previous hint was last or is no longer in the list, the loop ends with i at
                    // or past Count - 1 and the first hint is returned. For example, with 3 hints
                    // and the previous one at index 1, index 2 comes back; with the previous one
                    // at index 2 or missing, index 0 does.
                    if (_lastHint != null)
                    {
                        int i = 0;
                        for (; i < hints.Count; ++i)
                        {
                            if (hints[i].Equals(_lastHint))
                            {
                                break;
                            }
                        }

                        if (i >= hints.Count - 1)
                        {
                            _lastHint = hints[0];
                            return hints[0];
                        }
                        else
                        {
                            _lastHint = hints[i + 1];
                            return hints[i + 1];
                        }
                    }
                    else
                    {
                        _lastHint = hints[0];
                        return hints[0];
                    }
                }
            }

            // Return empty move if we couldn't find anything
            return new CardOp(CardSupply);
        }

        //-------------------------------------------------------------------------------------------------
        public CardAction GetAutomaticMove()
        {
            // This game makes no automatic moves and returns null.
            return null;
        }

        //-------------------------------------------------------------------------------------------------
        virtual public MoveState CurrentMoveState()
        {
            // Get a hint (cycling through all of them) to check if there are any moves left.
            CardOp hint = GetHintInternal(cycle: true);

            int currentStockCount = CardSupply.GetPile(Stock).Count;
            // Fires on the call where the stock has gone from non-empty to empty while the waste
            // still has cards. If a pass has already been counted and no useful hint was seen
            // since the flag was last cleared, the game is out of useful moves. Otherwise the flag
            // is cleared so the new pass is watched.
            if (_lastStockCount != currentStockCount &&
                CardSupply.GetPile(Waste).Count > 0 &&
                _lastStockCount > 0 &&
                currentStockCount == 0)
            {
                // Player has just passed through the deck
                // if Scoring is only in 3 Pass mode then we need this
                if (PassesThroughDeck > 0 &&
                    !_availableMovesSinceLastPassThroughDeck)
                {
                    // This return skips the baseline update below, so later calls keep returning
                    // this state until the stock count or the flag changes.
                    return MoveState.NO_MORE_USEFUL_MOVES;
                }

                _availableMovesSinceLastPassThroughDeck = false;
            }

            _lastStockCount = currentStockCount;

            // A hint whose source and destination are both other than the stock marks the current
            // pass as useful; draw and recycle hints do not.
            if (hint.Opcode != CardOp.Op.NONE &&
                hint.GetPile(CardOp.eMoveParams.SRC_PILE).Name != Stock &&
                hint.GetPile(CardOp.eMoveParams.DEST_PILE).Name != Stock)
            {
                _availableMovesSinceLastPassThroughDeck = true;
            }

            // While an animation runs or once the game is won, neither no-moves state is returned.
            if (CardSupply.WaitingForAnimation || IsGameWon())
            {
                return MoveState.MOVES_AVAILABLE;
            }

            // The animation check is repeated here, but the check above has already returned while
            // an animation runs.
            if (hint.Opcode == CardOp.Op.NONE && !CardSupply.WaitingForAnimation)
            {
                return MoveState.NO_MORE_MOVES;
            }

            return MoveState.MOVES_AVAILABLE;
        }

        /// <summary>
        /// Under STANDARD scoring the pass count is cleared, and the other modes keep it so their
        /// recycle limit still applies. CurrentMoveState's useful-moves check needs
        /// PassesThroughDeck above 0, so clearing it suppresses that result on the next pass.
        /// </summary>
        public void ResetNoMoreMovesState()
        {
            // If IsNumDecksLimited() == false then we have re-shuffles
            // there are unlimited re-shuffles in standard mode
            if (!IsNumDecksLimited())
            {
                PassesThroughDeck = 0;
            }
        }

        // Trigger tip event
        public void TriggerTip(TipEventArgs e)
        {
            // Lets code outside the rule checks raise a tip through the same event.
            if (OnTip != null)
            {
                OnTip(this, e);
            }
        }

        //-------------------------------------------------------------------------------------------------
        public void OnRunAction(CardAction action, bool undo, bool triggerTips)
        {
            // Reads Ops[0] directly, so the action must have at least one op; any action whose
            // first op is not a MOVE changes nothing.
            CardOp op = action.Ops[0];

            if (op.Opcode != CardOp.Op.MOVE)
            {
                return;
            }

            Pile srcPile = op.GetPile(CardOp.eMoveParams.SRC_PILE);
            Pile destPile = op.GetPile(CardOp.eMoveParams.DEST_PILE);

            //lets work out how many cards the player is using from the waste pile at any given time
            //may not need this in this game but it will track the users use of the waste pile
            if (srcPile.Type == Waste && (destPile.Type == Foundation || destPile.Type == Tableau))
            {
                // A forward play from the waste adds 1, and an undone one subtracts 1, never going
                // below 0. Any other MOVE sets the count to 0. For example, three
                // waste-to-foundation plays in a row reach 3; a tableau move then sets the count
                // to 0, while MaxCardsUsedFromWaste stays 3.
                _currentCardsUsedFromWaste = Math.Max(0, (undo) ? _currentCardsUsedFromWaste - 1 : _currentCardsUsedFromWaste + 1);
            }
            else
            {
                _currentCardsUsedFromWaste = 0;
            }

            MaxCardsUsedFromWaste = Math.Max(_currentCardsUsedFromWaste, MaxCardsUsedFromWaste);


            // the player is allowed one Ice Castle skill bonus if he completes an entire suit using one single stack - 
            // from the tableau foundations in Klondike - without the use of any other tableau cards
            if (destPile.Top != null && destPile.Type == Foundation && destPile.Top.Value == CardValue.King)
            {
                CardAction lastAction, secondLastAction;

                int lastValidIndex = FindLastNotUndoAction(CardSupply.ActionList.Count - 1, out lastAction);
                // The second search starts at the index the first one returned. If the first
                // search found nothing, that index is -1, the loop does not run, and the null
                // result fails the check below.
                FindLastNotUndoAction(lastValidIndex, out secondLastAction);

                if (lastAction != null && secondLastAction != null &&
                    destPile == lastAction.Ops[0].GetPile(CardOp.eMoveParams.DEST_PILE) &&
                    destPile == secondLastAction.Ops[0].GetPile(CardOp.eMoveParams.DEST_PILE))
                {
                    CompletedIceCastle = true;
                }
            }
        }

        /// <summary>
        /// Walks backwards from startIndex down to index 1; index 0 is not examined. A move is
        /// accepted if it sits at Count - 2, or if it lies earlier and the entry after it is not an
        /// UNDO. An entry at Count - 1 meets neither condition. It returns the index and the
        /// action, or -1 and null.
        /// </summary>
        private int FindLastNotUndoAction(int startIndex, out CardAction action)
        {
            IReadOnlyList<CardAction> actionList = CardSupply.ActionList;
            while (startIndex > 0)
            {
                if (actionList[startIndex].IsMove() &&
                    (startIndex == actionList.Count - 2 ||
                     (startIndex < actionList.Count - 2 && actionList[startIndex + 1].Ops[0].Opcode != CardOp.Op.UNDO)))
                {
                    action = actionList[startIndex];
                    return startIndex;
                }

                startIndex--;
            }

            action = null;
            return -1;
        }

        //-------------------------------------------------------------------------------------------------
        virtual public void OnRunSpecialAction(int tag, bool undo)
        {
            // A forward run of a tagged action counts a pass. Undoing one lowers the count only
            // when the number of passes is limited.
            if ((tag & TagPassThroughDeck) != 0)
            {
                if (!undo)
                {
                    PassesThroughDeck++;
                }
                else
                {
                    if (IsNumDecksLimited())
                    {
                        PassesThroughDeck--;
                    }
                }
            }
        }

        //-------------------------------------------------------------------------------------------------
        public void OnGameOver(List<CardAction> fullActionList, List<CardAction> collapsedActionList)
        {
            // The time bonus is added before the cumulative score is stored, so the next
            // cumulative game starts with the bonus included.
            int bonus = GetBonusScore(CardSupply.TimePlayed);
            CardSupply.Score += bonus;
            // Stores a cumulative game's final score so the next cumulative game starts from it.
            if (CardSupply.GetOption("Scoring") == LAS_VEGAS_CUMULATIVE)
            {
                Supply.CumulativeScore = CardSupply.Score;
            }
        }

        private bool IsNumDecksLimited()
        {
            // STANDARD has infinite Deck passes
            return CardSupply.GetOption("Scoring") != STANDARD;
        }

        //-------------------------------------------------------------------------------------------------
        public DealData GenerateDealData()
        {
            // Piles are read in this order: Stock, Waste, Foundation3 down to Foundation0, then
            // each Tableau/FaceDown pair from 6 down to 0. Card sequences go into the array in
            // that order, while each pile's MOVE is put in front of the script. The finished
            // script therefore starts with FaceDown0 and Tableau0 and ends with Waste and Stock,
            // the reverse of the array.
            int currentIndex = 0;
            string script = "";

            // The array has one slot per card in the supply, and currentIndex carries on across
            // piles; a 24-card stock, for example, fills slots 0 to 23.
            uint[] deal = new uint[this.CardSupply.Count];

            ProcessDealDataForPile(Stock, ref deal, ref script, ref currentIndex);
            ProcessDealDataForPile(Waste, ref deal, ref script, ref currentIndex);

            for (int i = 3; i >= 0; --i)
            {
                ProcessDealDataForPile(Foundation + i, ref deal, ref script, ref currentIndex);
            }

            for (int i = 6; i >= 0; --i)
            {
                ProcessDealDataForPile(Tableau + i, ref deal, ref script, ref currentIndex);
                ProcessDealDataForPile(Facedown + i, ref deal, ref script, ref currentIndex);
            }
            
            // Wrapped in BEGIN and END, the same framing that DefaultDealScript uses.
            script = "BEGIN " + script + "END";

            // The seed string built from the card array is paired with the script that recreates
            // this layout.
            return new DealData(Pile.ConstructSeedFromDeck(deal, this.CardSupply.Count).ToString(), script);
        }

        //-------------------------------------------------------------------------------------------------
        public void AddExtraDeals(int dealsCnt, bool logAction = true)
        {
            // Not implemented in this game
        }

        //-------------------------------------------------------------------------------------------------
        public void AddWildCard(bool logAction = true)
        {
            // Not implemented in this game
        }

        //-------------------------------------------------------------------------------------------------
        public void ApplyCurrentOptInAdBonus(OptInAdBonusTypes bonusType)
        {
            // Not implemented in this game
        }

        public Action WinSetAction { get; set; }
        
        //-------------------------------------------------------------------------------------------------
        private void ProcessDealDataForPile(string pileName, ref uint[] deck, ref string script, ref int currentIndex)
        {
            // A missing or empty pile adds nothing to the array or the script.
            Pile pile = CardSupply.GetPile(pileName);
            if (pile != null)
            {
                if (!pile.Empty)
                {
                    // Deal cards from the bottom up (1st Card off is 52nd card in Deck)
                    foreach (Card card in pile.GetCards())
                    {
                        // Each card's Sequence value is stored in the order GetCards returns the
                        // cards.
                        deck[currentIndex] = (uint) card.Sequence;
                        ++currentIndex;
                    }
                    // Putting each new MOVE in front of the script places piles processed later
                    // earlier in the script.
                    script = "MOVE Root " + pileName + " " + pile.Count + " " + script;
                }
            }
        }

        //-------------------------------------------------------------------------------------------------
        public void ForceDealScript(string script)
        {
            // Replaces the script the next Deal will run; null restores the default deal.
            DealScript = (script != null) ? script : DefaultDealScript;
        }
    }
}

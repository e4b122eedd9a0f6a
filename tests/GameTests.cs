/*
 * Exercises the Klondike authority on small hand-laid tables: hint order and cycling, the three
 * move states, win detection with timed and Las Vegas scoring, which cards may be picked up or
 * receive cards, and the waste and ice-castle counters. Layouts come from Table.Laid or a seeded
 * Table.Dealt, and moves go through Table.Play.
 */
using System.Linq;
using Torrarex.CardLogic;
using Torrarex.Solitaire.Klondike;

namespace Klondike.Tests
{
    public class GameTests
    {
        const string Standard = KlondikeAuthority.STANDARD;

        /// <summary>
        /// Leaves out the card count so hints compare on opcode and piles only.
        /// </summary>
        static string Text(CardOp op)
        {
            return $"{op.Opcode} {op.GetPile(CardOp.eMoveParams.SRC_PILE).Name} {op.GetPile(CardOp.eMoveParams.DEST_PILE).Name}";
        }

        [Fact]
        public void HintsComeInTheAuthoritysOrderAndCycle()
        {
            KlondikeAuthority authority = Table.Laid(Standard, "1", "Foundation0 AC", "Foundation1 AD", "Foundation2 AH",
                "Foundation3 AS", "Tableau0 2C", "Waste 2D", "Tableau1 KH", "Tableau2 QS", "Stock 5H");
            string[] all = { "MOVE Tableau0 Foundation0", "MOVE Waste Foundation1", "MOVE Tableau2 Tableau1", "MOVE Stock Stock" };

            Assert.Equal(all[0], Text(authority.GetHint()));
            // GetHint() did not advance the cycle, so the five calls with true give the four hints
            // in order and then wrap to the first.
            Assert.Equal(all.Append(all[0]), Enumerable.Range(0, 5).Select(i => Text(authority.GetHint(true))));
        }

        [Fact]
        public void StuckLayoutHasNoHintAndNoMoreMoves()
        {
            // A lone 2H and nothing else gives no hint at all.
            KlondikeAuthority authority = Table.Laid(Standard, "1", "Tableau0 2H");

            Assert.Equal(CardOp.Op.NONE, authority.GetHint().Opcode);
            Assert.Equal(MoveState.NO_MORE_MOVES, authority.CurrentMoveState());
            Assert.Equal(MoveState.MOVES_AVAILABLE, Table.Dealt(0).CurrentMoveState());
        }

        [Fact]
        public void PassWithNothingUsefulGivesNoMoreUsefulMoves()
        {
            // With draw 1 and only two stock cards, two draws, a -2 recycle back to Stock and
            // another draw still count as available; the draw that ends the second pass with
            // neither card played reports NO_MORE_USEFUL_MOVES.
            KlondikeAuthority authority = Table.Laid(Standard, "1", "Stock 5C 9D");
            string[] moves = { "MOVE Stock Waste -1", "MOVE Stock Waste -1", "MOVE Waste Stock -2", "MOVE Stock Waste -1" };
            foreach (string move in moves)
            {
                Assert.True(Table.Play(authority, move));
                Assert.Equal(MoveState.MOVES_AVAILABLE, authority.CurrentMoveState());
            }

            Assert.True(Table.Play(authority, "MOVE Stock Waste -1"));
            Assert.Equal(MoveState.NO_MORE_USEFUL_MOVES, authority.CurrentMoveState());
            authority.ResetNoMoreMovesState();
            Assert.Equal(0, authority.PassesThroughDeck);
        }

        /// <summary>
        /// At 40 seconds standard scoring expects 10 + 700000 / 40 = 17510, at 30 seconds just 10;
        /// Las Vegas cumulative ends at 5 and carries 5 into the next deal.
        /// </summary>
        [Theory]
        [InlineData(Standard, 40, 10 + 700000 / 40, 0)]
        [InlineData(Standard, 30, 10, 0)]
        [InlineData(KlondikeAuthority.LAS_VEGAS_CUMULATIVE, 40, 5, 5)]
        public void LastCardWinsAndCumulativeScoreCarriesOn(string scoring, int seconds, int finalScore, int cumulative)
        {
            // CumulativeScore is static, so it is zeroed to keep the theory cases apart.
            Supply.CumulativeScore = 0;
            KlondikeAuthority authority = Table.Laid(scoring, "1", "Foundation0 " + Table.Run('C'),
                "Foundation1 " + Table.Run('D'), "Foundation2 " + Table.Run('H'), "Foundation3 " + Table.Run('S', 12), "Tableau0 KS");
            authority.CardSupply.SetOption("KlondikeTimer", "true");
            // Played time is set before the winning move so it feeds the final score.
            authority.CardSupply.Tick(seconds);

            Assert.True(Table.Play(authority, "MOVE Tableau0 Foundation3 1"));
            Assert.True(authority.IsGameWon());
            Assert.Equal(4, authority.GetCompletedStacks());
            Assert.True(authority.CanAutoSolve());
            Assert.False(authority.CompletedIceCastle);
            Assert.Equal(finalScore, authority.CardSupply.Score);

            authority.CardSupply.SetOption("Scoring", KlondikeAuthority.LAS_VEGAS_CUMULATIVE);
            // Redealing under cumulative scoring starts from the carried total: 0 after a standard
            // win, 5 after a Las Vegas one.
            Assert.True(authority.Deal());
            Assert.Equal(cumulative, authority.CardSupply.Score);
        }

        [Fact]
        public void PickingUpFollowsTheRulesAndWaitsForAnimations()
        {
            KlondikeAuthority authority = Table.Laid(Standard, "1", "Tableau0 KH QS", "Waste 2C 3C", "Foundation0 AD 2D", "Stock 5H");
            Supply supply = authority.CardSupply;
            Card king = supply.GetPile("Tableau0").Bottom;

            // The king can be lifted with the queen on it, but only the top of the waste or a
            // foundation, and nothing from the stock.
            Assert.True(authority.CanPickupCard(king));
            Assert.True(authority.CanKeyboardFocusCard(supply.GetPile("Waste").Top));
            Assert.False(authority.CanPickupCard(supply.GetPile("Waste").Bottom));
            Assert.True(authority.CanPickupCard(supply.GetPile("Foundation0").Top));
            Assert.False(authority.CanPickupCard(supply.GetPile("Foundation0").Bottom));
            Assert.False(authority.CanPickupCard(supply.GetPile("Stock").Top));
            Assert.True(authority.CanAcceptCards(supply.GetPile("Foundation0")) && authority.CanAcceptCards(supply.GetPile("Tableau0")));
            Assert.False(authority.CanAcceptCards(supply.GetPile("Waste")));

            supply.WaitingForAnimation = true;
            Assert.False(authority.CanPickupCard(king));
            supply.WaitingForAnimation = false;
            supply.WaitingForBlockingAnimation = true;
            Assert.False(authority.CanPickupCard(king));
        }

        [Fact]
        public void WastePlaysAndIceCastleAreCounted()
        {
            KlondikeAuthority authority = Table.Laid(Standard, "1", "Waste 2C AC", "Foundation3 " + Table.Run('S', 11),
                "Tableau0 KS", "Tableau1 QS");

            // AC is the waste's top card, so these two plays take AC then 2C, giving 2 cards used
            // from the waste.
            Assert.True(Table.Play(authority, "MOVE Waste Foundation0 1"));
            Assert.True(Table.Play(authority, "MOVE Waste Foundation0 1"));
            Assert.True(Table.Play(authority, "MOVE Tableau1 Foundation3 1"));
            Assert.Equal(2, authority.MaxCardsUsedFromWaste);
            // The ice castle stays false after QS and turns true only with KS.
            Assert.False(authority.CompletedIceCastle);
            Assert.True(Table.Play(authority, "MOVE Tableau0 Foundation3 1"));
            Assert.True(authority.CompletedIceCastle);
        }
    }
}

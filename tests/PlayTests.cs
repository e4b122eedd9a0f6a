/*
 * Tests the Klondike rules, scoring and undo behaviour of KlondikeAuthority through its
 * CardSupply. Each test builds a KlondikeAuthority with Table.Laid from a scoring constant, a
 * second string and pile specs naming cards by rank and suit. It then plays command strings
 * through Table.Play and checks the piles, score, tips or PassesThroughDeck that result. One
 * command string can chain several MOVE ops, and the tests show that such a string is accepted or
 * refused as a whole.
 */
using System.Collections.Generic;
using System.Linq;
using Torrarex.CardLogic;
using Torrarex.Solitaire.Klondike;

namespace Klondike.Tests
{
    public class PlayTests
    {
        /// <summary>
        /// The two scoring modes compared below: Standard starts at 0 and allows a third recycle,
        /// while LasVegas starts at -52 and refuses it.
        /// </summary>
        const string Standard = KlondikeAuthority.STANDARD;
        const string LasVegas = KlondikeAuthority.LAS_VEGAS;

        [Fact]
        public void LegalTableauMoveRuns()
        {
            KlondikeAuthority authority = Table.Laid(Standard, "1", "Tableau0 KH", "Tableau1 QS");

            // QS goes on KH because it is one rank lower and of the other colour.
            Assert.True(Table.Play(authority, "MOVE Tableau1 Tableau0 1"));
            Assert.Equal("QS", Table.Name(authority.CardSupply.GetPile("Tableau0").Top));
            Assert.True(authority.CardSupply.GetPile("Tableau1").Empty);
        }

        [Theory]
        [InlineData("MOVE Tableau1 Tableau0 1", "Tips_SameColor")]
        [InlineData("MOVE Tableau2 Tableau0 1", "Tips_OutOfOrder")]
        [InlineData("MOVE Tableau1 Tableau4 1", "Tips_Klondike_EmptyPile")]
        [InlineData("MOVE Tableau3 Foundation0 1", "Tips_FoundationPile")]
        public void RefusedMoveChangesNothingAndRaisesItsTip(string move, string tip)
        {
            // Each refused case breaks one rule: QH on KH has the same colour, and JS on KH skips
            // a rank. Tableau4 is not laid, so QH would go onto an empty column. Foundation0 is
            // not laid either, so 2H would start an empty foundation.
            KlondikeAuthority authority = Table.Laid(Standard, "1", "Tableau0 KH", "Tableau1 QH", "Tableau2 JS", "Tableau3 2H");
            List<string> tips = new List<string>();
            authority.OnTip += (sender, e) => tips.Add(e.Key);
            string before = Table.Layout(authority.CardSupply);

            // A refusal must leave the layout as it was, raise exactly one tip and record no
            // action.
            Assert.False(Table.Play(authority, move));
            Assert.Equal(before, Table.Layout(authority.CardSupply));
            Assert.Equal(new[] { tip }, tips);
            Assert.Empty(authority.CardSupply.ActionList);
        }

        [Fact]
        public void EmptyingAColumnOverFaceDownCardsNeedsTheFlip()
        {
            KlondikeAuthority authority = Table.Laid(Standard, "1", "Tableau0 KH", "FaceDown1 5C", "Tableau1 QS");

            // Moving QS uncovers FaceDown1, so the move is refused alone and with a flip of the
            // wrong pile. It is accepted only with the matching flip, and the whole score of 5
            // comes from that one combined play.
            Assert.False(Table.Play(authority, "MOVE Tableau1 Tableau0 1"));
            Assert.False(Table.Play(authority, "MOVE Tableau1 Tableau0 1 MOVE FaceDown0 Tableau1 1"));
            Assert.True(Table.Play(authority, "MOVE Tableau1 Tableau0 1 MOVE FaceDown1 Tableau1 1"));
            Assert.Equal("5C", Table.Name(authority.CardSupply.GetPile("Tableau1").Top));
            Assert.True(authority.CardSupply.GetPile("FaceDown1").Empty);
            Assert.Equal(5, authority.CardSupply.Score);
        }

        [Fact]
        public void DrawTakesDrawCardsOrAllThatRemain()
        {
            // The last card listed is the top, so drawing three takes 5C, 4C and 3C and leaves 3C
            // on the Waste. With "3" a one-card draw is refused while four cards remain, but it is
            // accepted once only 2C is left.
            KlondikeAuthority authority = Table.Laid(Standard, "3", "Stock 2C 3C 4C 5C");

            Assert.False(Table.Play(authority, "MOVE Stock Waste -1"));
            Assert.True(Table.Play(authority, "MOVE Stock Waste -3"));
            Assert.Equal("3C", Table.Name(authority.CardSupply.GetPile("Waste").Top));
            Assert.False(Table.Play(authority, "MOVE Stock Waste -3"));
            Assert.True(Table.Play(authority, "MOVE Stock Waste -1"));
            Assert.Equal("2C", Table.Name(authority.CardSupply.GetPile("Waste").Top));
        }

        [Theory]
        [InlineData(LasVegas, false)]
        [InlineData(Standard, true)]
        public void RecycleTakesTheWholeWasteAndIsLimitedOutsideStandard(string scoring, bool thirdPass)
        {
            KlondikeAuthority authority = Table.Laid(scoring, "1", "Stock 2C", "Waste 3C 4C");

            // A recycle is refused while the Stock still holds a card. After the draw it must take
            // the whole Waste: -2 fails against three cards, while -3 succeeds.
            Assert.False(Table.Play(authority, "MOVE Waste Stock -2"));
            Assert.True(Table.Play(authority, "MOVE Stock Waste -1"));
            Assert.False(Table.Play(authority, "MOVE Waste Stock -2"));
            for (int pass = 1; pass <= 2; ++pass)
            {
                Assert.True(Table.Play(authority, "MOVE Waste Stock -3"));
                Assert.Equal(pass, authority.PassesThroughDeck);
                Assert.Equal("3C", Table.Name(authority.CardSupply.GetPile("Stock").Top));
                for (int draw = 0; draw < 3; ++draw)
                {
                    Assert.True(Table.Play(authority, "MOVE Stock Waste -1"));
                }
            }
            // After two passes only Standard allows a third recycle.
            Assert.Equal(thirdPass, Table.Play(authority, "MOVE Waste Stock -3"));
        }

        [Fact]
        public void LoneMoveCardIsAllowedUnchecked()
        {
            KlondikeAuthority authority = Table.Laid(Standard, "1", "Tableau0 KH", "Tableau1 QH");

            // The same same-colour move is refused as MOVE but allowed as MOVE_CARD, which is not
            // rule-checked.
            Assert.False(authority.IsActionAllowed(new CardAction(authority.CardSupply, "MOVE Tableau1 Tableau0 1"), false));
            Assert.True(authority.IsActionAllowed(new CardAction(authority.CardSupply, "MOVE_CARD Tableau1 Tableau0 1"), false));
        }

        [Theory]
        [InlineData(Standard, 0, 5, 10, 15, -10)]
        [InlineData(LasVegas, -52, 0, 5, 5, -5)]
        public void EachKindOfMoveScores(string scoring, int start, int wasteToTableau, int wasteToFoundation,
            int tableauToFoundationWithFlip, int foundationToTableau)
        {
            // JD goes on QC, AC goes to an empty foundation, and AS goes to a foundation with 9S
            // flipped up. Last, the top of Foundation0 goes onto that 9S. Standard ends at
            // 0+5+10+15-10 = 20, while LasVegas ends at -52+0+5+5-5 = -47.
            KlondikeAuthority authority = Table.Laid(scoring, "1",
                "Waste 2H AC JD", "FaceDown0 9S", "Tableau0 AS", "Tableau1 QC", "Foundation0 " + Table.Run('D', 8));
            Supply supply = authority.CardSupply;
            Assert.Equal(start, supply.Score);

            Assert.True(Table.Play(authority, "MOVE Waste Tableau1 1"));
            Assert.Equal(start + wasteToTableau, supply.Score);
            Assert.True(Table.Play(authority, "MOVE Waste Foundation1 1"));
            Assert.Equal(start + wasteToTableau + wasteToFoundation, supply.Score);
            Assert.True(Table.Play(authority, "MOVE Tableau0 Foundation2 1 MOVE FaceDown0 Tableau0 1"));
            int score = start + wasteToTableau + wasteToFoundation + tableauToFoundationWithFlip;
            Assert.Equal(score, supply.Score);
            Assert.True(Table.Play(authority, "MOVE Foundation0 Tableau0 1"));
            Assert.Equal(score + foundationToTableau, supply.Score);
        }

        [Theory]
        [InlineData(Standard, 0)]
        [InlineData(LasVegas, -52)]
        public void ScoreStopsAtTheFloor(string scoring, int floor)
        {
            KlondikeAuthority authority = Table.Laid(scoring, "1", "Foundation0 AD 2D", "Tableau0 3S");

            // The penalty for foundation to tableau would go under the floor (0-10 in Standard,
            // -52-5 in LasVegas), so the score is clamped there.
            Assert.True(Table.Play(authority, "MOVE Foundation0 Tableau0 1"));
            Assert.Equal(floor, authority.CardSupply.Score);
            // Undo leaves the score at the floor and does not add back the part of the penalty
            // that was never applied.
            Assert.True(Table.Play(authority, "UNDO"));
            Assert.Equal(floor, authority.CardSupply.Score);
        }

        [Fact]
        public void TimerScoreNeedsKlondikeTimer()
        {
            KlondikeAuthority authority = Table.Laid(Standard, "1", "Tableau0 KH");
            // The two ticks add up to a TimePlayed of 350.
            authority.CardSupply.Tick(349.5);
            authority.CardSupply.Tick(0.5);

            Assert.Equal(350, authority.CardSupply.TimePlayed);
            // With KlondikeTimer unset the timer score is 0, and with it set to "true" it is 2000.
            Assert.Equal(0, authority.GetScoreForTimer(0, 0));
            authority.CardSupply.SetOption("KlondikeTimer", "true");
            Assert.Equal(2000, authority.GetScoreForTimer(0, 0));
        }

        [Fact]
        public void UndoBringsBackPilesAndScore()
        {
            KlondikeAuthority authority = Table.Laid(Standard, "3", "Stock 2C 3C 4C 5C", "Waste JD", "Tableau0 QC");
            string before = Table.Layout(authority.CardSupply);

            Assert.True(Table.Play(authority, "MOVE Waste Tableau0 1"));
            Assert.True(Table.Play(authority, "MOVE Stock Waste -3"));
            // Each undo reverses the latest remaining action, so two undos bring back the original
            // layout and a score of 0.
            Assert.True(Table.Play(authority, "UNDO"));
            Assert.True(Table.Play(authority, "UNDO"));

            Assert.Equal(before, Table.Layout(authority.CardSupply));
            Assert.Equal(0, authority.CardSupply.Score);
            // A third undo fails because nothing is left to undo. The undos that succeed are kept
            // in ActionList, so exactly two UNDO entries are found and the refused one is not
            // recorded.
            Assert.False(Table.Play(authority, "UNDO"));
            Assert.Equal(2, authority.CardSupply.ActionList.Count(action => action.Ops[0].Opcode == CardOp.Op.UNDO));
        }

        [Theory]
        [InlineData(LasVegas, 0)]
        [InlineData(Standard, 1)]
        public void UndoingARecycleLowersPassesOnlyWhenLimited(string scoring, int passes)
        {
            KlondikeAuthority authority = Table.Laid(scoring, "1", "Waste 3C 4C");

            // The Stock is empty, so the two-card Waste can be recycled with -2 at once.
            Assert.True(Table.Play(authority, "MOVE Waste Stock -2"));
            Assert.Equal(1, authority.PassesThroughDeck);
            Assert.True(Table.Play(authority, "UNDO"));
            // Undoing the recycle lowers PassesThroughDeck back to 0 under LasVegas, but leaves it
            // at 1 under Standard.
            Assert.Equal(passes, authority.PassesThroughDeck);
        }
    }
}

/*
 * Checks that dealing lays out the Klondike table, that one seed always yields one layout, that a
 * seed with a deal script rebuilds a layout reached by play, and that a script naming an unknown
 * pile makes Deal fail.
 */
using System.Linq;
using System.Numerics;
using Torrarex.CardLogic;
using Torrarex.Solitaire.Klondike;

namespace Klondike.Tests
{
    public class DealTests
    {
        [Fact]
        public void RandomDealLaysOutSevenColumnsAndKeepsItsSeed()
        {
            KlondikeAuthority authority = Table.Dealt(0);
            Supply supply = authority.CardSupply;

            for (int i = 0; i < 7; ++i)
            {
                Assert.Equal(1, supply.GetPile("Tableau" + i).Count);
                Assert.Equal(i, supply.GetPile("FaceDown" + i).Count);
            }
            // 24 is what remains of 52 after the seven columns take 1+2+...+7 = 28 cards.
            Assert.Equal(24, supply.GetPile("Stock").Count);
            Assert.True(supply.GetPile("Waste").Empty);
            Assert.True(supply.RootPile.Empty);
            Assert.Equal(0, Enumerable.Range(0, 4).Sum(i => supply.GetPile("Foundation" + i).Count));
            // 52 distinct suit and value pairs across all piles means no card is lost or doubled.
            Assert.Equal(52, Table.PileNames.SelectMany(name => supply.GetPile(name).GetCards())
                .Select(card => (card.Suit, card.Value)).Distinct().Count());
            Assert.NotEqual(BigInteger.Zero, supply.DeckSeed);
        }

        [Fact]
        public void OneSeedGivesOneDeal()
        {
            BigInteger seed = Table.Dealt(0).CardSupply.DeckSeed;

            Assert.Equal(Table.Layout(Table.Dealt(seed).CardSupply), Table.Layout(Table.Dealt(seed).CardSupply));
            Assert.NotEqual(Table.Layout(Table.Dealt(seed).CardSupply), Table.Layout(Table.Dealt(seed + 1).CardSupply));
        }

        [Fact]
        public void DealDataRestoresThePlayedLayout()
        {
            KlondikeAuthority played = Table.Dealt(0);
            // RunActions skips the authority, so these moves need not be legal; -3 turns three
            // stock cards onto the waste.
            CardAction.RunActions(played.CardSupply,
                "MOVE Stock Waste -3 MOVE Tableau6 Foundation2 1 MOVE FaceDown6 Tableau6 1 MOVE Tableau3 Tableau6 1");
            DealData data = played.GenerateDealData();

            KlondikeAuthority restored = Table.Dealt(BigInteger.Parse(data.Seed), data.Script);

            Assert.Equal(Table.Layout(played.CardSupply), Table.Layout(restored.CardSupply));
            // With the forced script cleared, Deal gives a plain deal again: six face-down cards
            // in column 6 and a full stock.
            restored.ForceDealScript(null);
            Assert.True(restored.Deal());
            Assert.Equal(6, restored.CardSupply.GetPile("FaceDown6").Count);
            Assert.Equal(24, restored.CardSupply.GetPile("Stock").Count);
        }

        [Fact]
        public void ScriptNamingAMissingPileFailsTheDeal()
        {
            KlondikeAuthority authority = new KlondikeAuthority();
            authority.Setup();
            // Nowhere is no pile, so the op gets a null destination.
            authority.ForceDealScript("BEGIN MOVE Root Nowhere 52 END");

            Assert.False(authority.Deal());
        }
    }
}

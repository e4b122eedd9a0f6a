using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Torrarex.CardLogic;
using Torrarex.Solitaire.Klondike;

namespace Klondike.Tests
{
    // Deals tables for the tests.
    static class Table
    {
        public static readonly string[] PileNames =
        {
            "Stock", "Waste", "Foundation0", "Foundation1", "Foundation2", "Foundation3",
            "FaceDown0", "FaceDown1", "FaceDown2", "FaceDown3", "FaceDown4", "FaceDown5", "FaceDown6",
            "Tableau0", "Tableau1", "Tableau2", "Tableau3", "Tableau4", "Tableau5", "Tableau6",
        };

        public static KlondikeAuthority Dealt(BigInteger seed, string script = null)
        {
            KlondikeAuthority authority = new KlondikeAuthority();
            authority.Setup();
            authority.CardSupply.SetOption("Draw", "1");
            authority.CardSupply.SetOption("Scoring", KlondikeAuthority.STANDARD);
            authority.CardSupply.DeckSeed = seed;
            authority.ForceDealScript(script);
            Assert.True(authority.Deal());
            return authority;
        }

        // Every pile's Sequence numbers, bottom to top.
        public static string Layout(Supply supply)
        {
            return string.Join(" | ", PileNames.Select(name =>
                name + ":" + string.Join(",", supply.GetPile(name).GetCards().Select(card => card.Sequence))));
        }
    }
}

/*
 * Builds Klondike games for the tests and reads them back. Dealt sets up an authority with the
 * draw and scoring options, a seed and a forced deal script, and asserts that the deal succeeds.
 * Laid turns named pile contents into a deck order and its seed so that its Root-to-pile script
 * hands each pile exactly its cards. The helpers convert between card names and Sequence numbers,
 * play action text and print pile layouts.
 */
using System;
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

        public static KlondikeAuthority Dealt(BigInteger seed, string script = null,
            string scoring = KlondikeAuthority.STANDARD, string draw = "1")
        {
            KlondikeAuthority authority = new KlondikeAuthority();
            authority.Setup();
            authority.CardSupply.SetOption("Draw", draw);
            authority.CardSupply.SetOption("Scoring", scoring);
            authority.CardSupply.DeckSeed = seed;
            // The options and DeckSeed are set first, so they are in place when Deal runs.
            authority.ForceDealScript(script);
            Assert.True(authority.Deal());
            return authority;
        }

        static readonly string[] Values = "A 2 3 4 5 6 7 8 9 10 J Q K".Split(' ');

        // Deals the piles given as "Tableau0 KH QS", cards bottom to top; the other cards stay in Root.
        public static KlondikeAuthority Laid(string scoring, string draw, params string[] piles)
        {
            List<string[]> named = piles.Select(pile => pile.Split(' ')).ToList();
            List<uint> inPlay = named.SelectMany(pile => pile.Skip(1)).Select(Sequence).ToList();
            // The cards not named in any pile stay lowest in Root, in Sequence order.
            List<uint> deck = Enumerable.Range(0, 52).Select(i => (uint)i).Except(inPlay).ToList();
            // The first-named pile's cards end up on top. With "Tableau0 KH QS", "Tableau1 AC" the
            // deck ends ... AC KH QS, so MOVE Root Tableau0 2 takes KH QS as a block in that
            // order, and Tableau1 then gets AC.
            for (int i = named.Count - 1; i >= 0; --i)
            {
                deck.AddRange(named[i].Skip(1).Select(Sequence));
            }
            string script = "BEGIN " + string.Concat(named.Select(pile => $"MOVE Root {pile[0]} {pile.Length - 1} ")) + "END";
            // The 52 assumes a single deck with no jokers.
            return Dealt(Pile.ConstructSeedFromDeck(deck.ToArray(), 52), script, scoring, draw);
        }

        // "10H" is the ten of hearts; suits are created in the order C, D, H, S.
        public static uint Sequence(string card)
        {
            // Value indexes run from 0 for A, so "10H" gives 2 * 13 + 9 = 35.
            int value = Array.IndexOf(Values, card.Substring(0, card.Length - 1));
            return (uint)("CDHS".IndexOf(card[card.Length - 1]) * 13 + value);
        }

        // The A to K of a suit, or the first count of them.
        public static string Run(char suit, int count = 13)
        {
            return string.Join(" ", Values.Take(count).Select(value => value + suit));
        }

        public static bool Play(KlondikeAuthority authority, string text)
        {
            // triggerTips is true, and the result is whether the action ran.
            return authority.CardSupply.RunAction(new CardAction(authority.CardSupply, text), true);
        }

        public static string Name(Card card)
        {
            // ValueNum - 1 indexes Values, and the suit letter is the first letter of the suit's
            // name.
            return Values[card.ValueNum - 1] + card.Suit.ToString()[0];
        }

        // Every pile's Sequence numbers, bottom to top.
        public static string Layout(Supply supply)
        {
            return string.Join(" | ", PileNames.Select(name =>
                name + ":" + string.Join(",", supply.GetPile(name).GetCards().Select(card => card.Sequence))));
        }
    }
}

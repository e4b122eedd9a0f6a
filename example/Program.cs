/*
 * Deals one Klondike game from command-line options and plays it from standard input, one action a
 * line, printing the outcome, score, move state and every pile after each. A blank line is
 * skipped, HINT prints the next hint without playing, and any other line is parsed into a
 * CardAction and run through Supply.RunAction with tips on. The OnTip handler keeps the key of the
 * last tip raised while that action ran.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Numerics;
using Torrarex.CardLogic;

namespace Torrarex.Solitaire.Klondike.Example
{
    /// <summary>
    /// A console host: deals a game and plays the actions typed on standard input, one a line.
    /// dotnet run --project example -- SEED DRAW SCORING
    /// </summary>
    public static class Program
    {
        //-------------------------------------------------------------------------------------------------
        public static void Main(string[] args)
        {
            KlondikeAuthority authority = new KlondikeAuthority();
            authority.Setup();
            Supply supply = authority.CardSupply;
            supply.SetOption("Draw", args.Length > 1 ? args[1] : "1");
            supply.SetOption("Scoring", args.Length > 2 ? args[2] : KlondikeAuthority.STANDARD);
            supply.SetOption("KlondikeTimer", "true");
            // No seed argument leaves DeckSeed at zero; the Seed line printed after the deal shows
            // the value it then holds.
            supply.DeckSeed = args.Length > 0 ? BigInteger.Parse(args[0]) : BigInteger.Zero;

            string tip = null;
            authority.OnTip += (sender, e) => tip = e.Key;

            if (!authority.Deal())
            {
                Console.WriteLine("The deal failed.");
                return;
            }
            Console.WriteLine("Seed " + supply.DeckSeed);
            Console.WriteLine("Score " + supply.Score);
            PrintTable(supply);

            Stopwatch clock = Stopwatch.StartNew();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line == "")
                {
                    continue;
                }
                if (line == "HINT")
                {
                    Console.WriteLine(OpText(authority.GetHint(true)));
                    continue;
                }

                // The clock restarts only here, so time spent on HINT and blank lines counts
                // toward the next action.
                supply.Tick(clock.Elapsed.TotalSeconds);
                clock.Restart();
                // Cleared before each action so a tip from an earlier action is not printed again.
                tip = null;
                bool ran;
                // Parsing throws on an unknown opcode, too few tokens or a count that is not an
                // integer; any exception from parsing or running skips the line with its message.
                try
                {
                    ran = supply.RunAction(new CardAction(supply, line), true);
                }
                catch (Exception e)
                {
                    Console.WriteLine("Not an action: " + e.Message);
                    continue;
                }

                Console.WriteLine((ran ? "ran" : "refused") + (tip != null ? " " + tip : ""));
                Console.WriteLine("Score " + supply.Score + ", " + authority.CurrentMoveState());
                PrintTable(supply);
                if (authority.IsGameWon())
                {
                    Console.WriteLine("won");
                }
            }
        }

        //-------------------------------------------------------------------------------------------------
        static void PrintTable(Supply supply)
        {
            string[] names = { "Stock", "Waste", "Foundation0", "Foundation1", "Foundation2", "Foundation3" };
            // Order: Stock, Waste, four foundations, then each column's face-down pile followed by
            // its Tableau pile.
            foreach (string name in names.Concat(Enumerable.Range(0, 7).SelectMany(i => new[] { "FaceDown" + i, "Tableau" + i })))
            {
                Pile pile = supply.GetPile(name);
                // Face-down piles print only how many cards they hold; the rest list cards bottom
                // to top, e.g. "Tableau3    KS QH".
                string cards = pile.Type == "FaceDown" ? pile.Count.ToString() : string.Join(" ", pile.GetCards().Select(CardText));
                Console.WriteLine(name.PadRight(12) + cards);
            }
        }

        //-------------------------------------------------------------------------------------------------
        static string CardText(Card card)
        {
            string[] values = { "", "A", "2", "3", "4", "5", "6", "7", "8", "9", "10", "J", "Q", "K" };
            // Index 0 is blank for CardValue.None, and the suit is its enum name's first letter,
            // so the ten of hearts prints "10H".
            return values[card.ValueNum] + card.Suit.ToString()[0];
        }

        //-------------------------------------------------------------------------------------------------
        static string OpText(CardOp op)
        {
            // A NONE op, as GetHint gives when nothing can be played, prints just "NONE"; a move
            // prints opcode, source, destination and count, e.g. "MOVE Tableau0 Foundation0 1".
            if (op.Opcode != CardOp.Op.MOVE && op.Opcode != CardOp.Op.MOVE_CARD)
            {
                return op.Opcode.ToString();
            }
            return op.Opcode + " " + op.GetPile(CardOp.eMoveParams.SRC_PILE).Name + " " +
                   op.GetPile(CardOp.eMoveParams.DEST_PILE).Name + " " + op.GetNumber(CardOp.eMoveParams.NUM_CARDS);
        }
    }
}

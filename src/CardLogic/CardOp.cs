/*
 * Represents one step of an action: an opcode and, for the two move opcodes, a source pile, a
 * destination pile and a card count, read from text tokens against a supply's piles. Run hands the
 * count to Pile.MoveTo in either direction, so the same op both plays and takes back a move.
 * Equals compares ops by opcode, pile identity and count.
 */
using System;

namespace Torrarex.CardLogic
{
    //-------------------------------------------------------------------------------------------------
    //-------------------------------------------------------------------------------------------------
    public class CardOp
    {
        /// <summary>
        /// Parse maps tokens to these names with Enum.Parse, so the text must spell them exactly.
        /// </summary>
        public enum Op
        {
            NONE,
            MOVE,
            MOVE_CARD,
            UNDO
        }

        public enum eMoveParams
        {
            SRC_PILE,
            DEST_PILE,
            NUM_CARDS
        }

        public Op Opcode { get; private set; }

        private readonly Supply _supply;
        /// <summary>
        /// Index 0 is the source and 1 the destination, as eMoveParams orders them; NUM_CARDS has
        /// no slot here.
        /// </summary>
        private readonly Pile[] _piles = new Pile[2];
        /// <summary>
        /// A negative count moves cards one at a time and so turns them over, as in "MOVE Stock
        /// Waste -3".
        /// </summary>
        private int _number;

        //-------------------------------------------------------------------------------------------------
        public CardOp(Supply supply)
        {
            _supply = supply;
            Opcode = Op.NONE;
        }

        /// <summary>
        /// Reads one op at index: "MOVE src dest n", "MOVE_CARD src dest n" or "UNDO". A pile name
        /// the supply lacks gives a null pile. Returns the index after the op.
        /// </summary>
        virtual public int Parse(string[] tokens, int index)
        {
            Opcode = Enum.Parse<Op>(tokens[index]);
            if (Opcode != Op.MOVE && Opcode != Op.MOVE_CARD)
            {
                return index + 1;
            }

            _piles[(int)eMoveParams.SRC_PILE] = _supply.GetPile(tokens[index + 1]);
            _piles[(int)eMoveParams.DEST_PILE] = _supply.GetPile(tokens[index + 2]);
            _number = int.Parse(tokens[index + 3]);
            return index + 4;
        }

        //-------------------------------------------------------------------------------------------------
        virtual public Pile GetPile(eMoveParams param)
        {
            return _piles[(int)param];
        }

        //-------------------------------------------------------------------------------------------------
        virtual public int GetNumber(eMoveParams param)
        {
            // The parameter is ignored; every call returns the one count.
            return _number;
        }

        /// <summary>
        /// True when running the op would change no pile.
        /// </summary>
        internal bool IsNoop()
        {
            if (Opcode == Op.MOVE || Opcode == Op.MOVE_CARD)
            {
                return _number == 0 || _piles[0] == _piles[1];
            }
            return Opcode == Op.NONE;
        }

        /// <summary>
        /// Moves the cards, or moves them back when undo is set.
        /// </summary>
        internal void Run(bool undo)
        {
            if (Opcode == Op.MOVE || Opcode == Op.MOVE_CARD)
            {
                Pile src = GetPile(eMoveParams.SRC_PILE);
                Pile dest = GetPile(eMoveParams.DEST_PILE);
                if (undo)
                {
                    // Undo runs MoveTo back with the same signed count, which restores order in
                    // both modes: Stock ending a b c moved -3 gives Waste c b a, and moving -3
                    // back puts a, b, c onto Stock again.
                    dest.MoveTo(src, _number);
                }
                else
                {
                    src.MoveTo(dest, _number);
                }
            }
        }

        //-------------------------------------------------------------------------------------------------
        public override bool Equals(object obj)
        {
            CardOp other = obj as CardOp;
            // Piles are compared by reference, so ops parsed separately against the same supply
            // match.
            return other != null && other.Opcode == Opcode && other._piles[0] == _piles[0] &&
                   other._piles[1] == _piles[1] && other._number == _number;
        }

        //-------------------------------------------------------------------------------------------------
        public override int GetHashCode()
        {
            return HashCode.Combine(Opcode, _piles[0], _piles[1], _number);
        }
    }
}

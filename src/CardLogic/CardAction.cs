using System;
using System.Collections.Generic;

namespace Torrarex.CardLogic
{
    //-------------------------------------------------------------------------------------------------
    //-------------------------------------------------------------------------------------------------
    public class CardAction
    {
        public List<CardOp> Ops { get; private set; }

        /// <summary>
        /// Flags the authority sets while scoring the action.
        /// </summary>
        public int Tag { get; set; }

        /// <summary>
        /// Reads ops from text such as "MOVE Tableau2 Tableau5 1 MOVE FaceDown2 Tableau2 1".
        /// BEGIN and END are skipped.
        /// </summary>
        public CardAction(Supply supply, string text)
        {
            Ops = new List<CardOp>();
            string[] tokens = text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            int index = 0;
            while (index < tokens.Length)
            {
                if (tokens[index] == "BEGIN" || tokens[index] == "END")
                {
                    ++index;
                    continue;
                }
                CardOp op = new CardOp(supply);
                index = op.Parse(tokens, index);
                Ops.Add(op);
            }
        }

        //-------------------------------------------------------------------------------------------------
        virtual public bool IsMove()
        {
            return Ops[0].Opcode == CardOp.Op.MOVE;
        }

        //-------------------------------------------------------------------------------------------------
        virtual public bool IsNoop()
        {
            return Ops.TrueForAll(op => op.IsNoop());
        }

        /// <summary>
        /// Runs a script's ops straight on the piles: no authority check, no score, nothing logged.
        /// </summary>
        public static void RunActions(Supply supply, string script)
        {
            foreach (CardOp op in new CardAction(supply, script).Ops)
            {
                op.Run(false);
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Numerics;

namespace Torrarex.CardLogic
{
    //-------------------------------------------------------------------------------------------------
    //-------------------------------------------------------------------------------------------------
    public class Pile
    {
        public string Name { get; private set; }
        public string Type { get; private set; }
        public Supply Supply { get; private set; }

        // Bottom to top.
        private readonly List<Card> _cards = new List<Card>();

        //-------------------------------------------------------------------------------------------------
        public Pile(Supply supply, string name, string type)
        {
            Supply = supply;
            Name = name;
            Type = type;
        }

        //-------------------------------------------------------------------------------------------------
        public int Count
        {
            get { return _cards.Count; }
        }

        //-------------------------------------------------------------------------------------------------
        public bool Empty
        {
            get { return _cards.Count == 0; }
        }

        //-------------------------------------------------------------------------------------------------
        public Card Top
        {
            get { return NthFromTop(1); }
        }

        //-------------------------------------------------------------------------------------------------
        public Card Bottom
        {
            get { return NthFromTop(_cards.Count); }
        }

        /// <summary>
        /// 1 is the top card. Any n out of range gives null.
        /// </summary>
        virtual public Card NthFromTop(int n)
        {
            if (n < 1 || n > _cards.Count)
            {
                return null;
            }
            return _cards[_cards.Count - n];
        }

        /// <summary>
        /// 1 for the top card.
        /// </summary>
        virtual public int GetCardPosFromEnd(Card card)
        {
            return _cards.Count - _cards.IndexOf(card);
        }

        //-------------------------------------------------------------------------------------------------
        virtual public IEnumerable<Card> GetCards()
        {
            return _cards;
        }

        //-------------------------------------------------------------------------------------------------
        internal void Add(Card card)
        {
            card.Pile = this;
            _cards.Add(card);
        }

        /// <summary>
        /// A positive num moves the top num cards as one block, their order kept. A negative num
        /// moves -num cards one at a time, so their order turns over.
        /// </summary>
        internal void MoveTo(Pile dest, int num)
        {
            if (num > 0)
            {
                List<Card> block = _cards.GetRange(_cards.Count - num, num);
                _cards.RemoveRange(_cards.Count - num, num);
                foreach (Card card in block)
                {
                    dest.Add(card);
                }
            }
            for (int i = 0; i < -num; ++i)
            {
                Card card = _cards[_cards.Count - 1];
                _cards.RemoveAt(_cards.Count - 1);
                dest.Add(card);
            }
        }

        /// <summary>
        /// A seed is 1 more than the rank of a card order among all orders of the cards, the
        /// cards being taken by Sequence. Seed 0 picks a random order. Returns the seed used.
        /// </summary>
        virtual public BigInteger Shuffle(BigInteger seed)
        {
            int count = _cards.Count;
            if (seed.IsZero)
            {
                Random random = new Random();
                for (int i = 0; i < count; ++i)
                {
                    seed = seed * (count - i) + random.Next(count - i);
                }
                seed += 1;
            }

            // Digit i picks the card, among those left, that goes i-th from the bottom.
            int[] digits = new int[count];
            BigInteger rank = seed - 1;
            for (int i = count - 1; i >= 0; --i)
            {
                digits[i] = (int)(rank % (count - i));
                rank /= count - i;
            }

            List<Card> left = new List<Card>(_cards);
            left.Sort((a, b) => a.Sequence.CompareTo(b.Sequence));
            _cards.Clear();
            foreach (int digit in digits)
            {
                _cards.Add(left[digit]);
                left.RemoveAt(digit);
            }
            return seed;
        }

        /// <summary>
        /// The seed whose Shuffle puts the cards with these Sequence numbers bottom to top in
        /// this order.
        /// </summary>
        public static BigInteger ConstructSeedFromDeck(uint[] deck, int count)
        {
            List<uint> left = new List<uint>(deck);
            left.Sort();
            BigInteger rank = 0;
            for (int i = 0; i < count; ++i)
            {
                int digit = left.IndexOf(deck[i]);
                left.RemoveAt(digit);
                rank = rank * (count - i) + digit;
            }
            return rank + 1;
        }
    }
}

/*
 * Holds one card's fixed value, suit and creation index together with the pile it lies in, and
 * derives its number and colour from the enums.
 */
namespace Torrarex.CardLogic
{
    //-------------------------------------------------------------------------------------------------
    //-------------------------------------------------------------------------------------------------
    public class Card
    {
        public CardValue Value { get; private set; }
        public CardSuit Suit { get; private set; }

        /// <summary>
        /// The card's place in its supply's creation order, from 0 to Count-1.
        /// </summary>
        public int Sequence { get; private set; }

        /// <summary>
        /// The pile that holds the card now.
        /// </summary>
        public Pile Pile { get; internal set; }

        //-------------------------------------------------------------------------------------------------
        public Card(CardValue value, CardSuit suit, int sequence)
        {
            // Pile stays null here; Pile.Add sets it when a pile takes the card.
            Value = value;
            Suit = suit;
            Sequence = sequence;
        }

        //-------------------------------------------------------------------------------------------------
        public int ValueNum
        {
            // Ace gives 1 and King 13, from the enum order; a joker's CardValue.None gives 0.
            get { return (int)Value; }
        }

        //-------------------------------------------------------------------------------------------------
        public CardColor Color
        {
            get
            {
                // Jokers, made with CardSuit.None, fall to the default and have no colour.
                switch (Suit)
                {
                    case CardSuit.Hearts:
                    case CardSuit.Diamonds:
                        return CardColor.Red;

                    case CardSuit.Clubs:
                    case CardSuit.Spades:
                        return CardColor.Black;

                    default:
                        return CardColor.None;
                }
            }
        }
    }
}

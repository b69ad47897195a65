// Part of the stand-in for the game server: a shuffled deck of 52 cards.

using System;
using System.Collections.Generic;

namespace PokerServer
{
    internal class Deck
    {
        private static readonly Random random = new Random();
        private readonly List<Card> cards = new List<Card>();

        public Deck()
        {
            foreach (Card.SUIT suit in Enum.GetValues(typeof(Card.SUIT)))
            {
                foreach (Card.VALUE value in Enum.GetValues(typeof(Card.VALUE)))
                {
                    cards.Add(new Card { Value = value, Suit = suit, Position = Card.POSITION.normal });
                }
            }
            lock (random)
            {
                for (int i = cards.Count - 1; i > 0; i--)
                {
                    int j = random.Next(i + 1);
                    Card swap = cards[i];
                    cards[i] = cards[j];
                    cards[j] = swap;
                }
            }
        }

        public Card Draw()
        {
            Card card = cards[cards.Count - 1];
            cards.RemoveAt(cards.Count - 1);
            return card;
        }

        public List<Card> Draw(int count)
        {
            List<Card> drawn = new List<Card>();
            for (int i = 0; i < count; i++)
            {
                drawn.Add(Draw());
            }
            return drawn;
        }

        // The texture name the client builds: value (2..10, j q k a) then the suit's first letter.
        public static string Name(Card card)
        {
            string value = (int)card.Value > 10
                ? card.Value.ToString().ToLower()[0].ToString()
                : ((int)card.Value).ToString();
            return value + card.Suit.ToString().ToLower()[0];
        }
    }
}

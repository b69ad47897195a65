public class Card
{
    // Jack to Ace are named so that their first letter, lowered, names the texture.
    public enum VALUE : byte
    {
        Two = 2, Three, Four, Five, Six, Seven, Eight, Nine, Ten, Jack, Queen, King, Ace
    }

    public enum SUIT : byte
    {
        Clubs, Diamonds, Hearts, Spades
    }

    // The first letter tells the board: normal (one board), upper (first of two), lower (second).
    public enum POSITION : byte
    {
        normal, upper, lower
    }

    public VALUE Value { get; set; }
    public SUIT Suit { get; set; }
    public POSITION Position { get; set; }
}

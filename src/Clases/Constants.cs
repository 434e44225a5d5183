/*
 * Holds the app's fixed text: the distress word, a list of common phrases, and a table that maps
 * upper-case letters, digits and the space to Morse code.
 */
namespace MorseBlinker.Clases;

public static class Constants
{
    public const string SOS = "SOS";

    /// <summary>
    /// The tests pick index 1 of this list as an answer to the phrase sheet and expect the text
    /// field to take it exactly.
    /// </summary>
    public static readonly string[] TypicalWords =
    {
        "SOS", "HELP", "HELLO", "OK", "YES", "NO", "I AM HERE"
    };

    // International Morse code; the space stands for the gap between words.
    public static readonly Dictionary<char, string> MorseCode = new()
    {
        ['A'] = ".-", ['B'] = "-...", ['C'] = "-.-.", ['D'] = "-..", ['E'] = ".",
        ['F'] = "..-.", ['G'] = "--.", ['H'] = "....", ['I'] = "..", ['J'] = ".---",
        ['K'] = "-.-", ['L'] = ".-..", ['M'] = "--", ['N'] = "-.", ['O'] = "---",
        ['P'] = ".--.", ['Q'] = "--.-", ['R'] = ".-.", ['S'] = "...", ['T'] = "-",
        ['U'] = "..-", ['V'] = "...-", ['W'] = ".--", ['X'] = "-..-", ['Y'] = "-.--",
        ['Z'] = "--..",
        ['0'] = "-----", ['1'] = ".----", ['2'] = "..---", ['3'] = "...--", ['4'] = "....-",
        ['5'] = ".....", ['6'] = "-....", ['7'] = "--...", ['8'] = "---..", ['9'] = "----.",
        [' '] = "/"
    };
}

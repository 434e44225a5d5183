/*
 * One row of the page's Morse table: a character and its code.
 */
namespace MorseBlinker.Clases;

public class MorseItem
{
    public string Letter { get; set; } = "";
    public string Morse { get; set; } = "";
}

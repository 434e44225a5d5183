/*
 * Checks the Morse page end to end: each test types command lines into the phone, then asserts on
 * what was printed, such as output text, flash durations, clipboard text and toasts. Each test
 * instance gets its own captured console and its own phone, so Lines sees only that test's
 * printing. Flashes turns printed durations into dots and dashes, and FlashesAfterRun polls for
 * them because they appear after Type returns.
 */
using System.Globalization;
using System.Reflection;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Devices;
using Xunit;

namespace MorseBlinker.Tests;

// Each test drives the page through the stand-in phone, as the program does, and reads what it prints.
// The phone's dispatcher, flashlight and clipboard are one per process, so these run one after another.
public class PhoneTests
{
    private readonly StringWriter _screen = new();
    private readonly Phone _phone;

    public PhoneTests()
    {
        // Redirecting first is needed because the Phone constructor prints the Morse table that
        // the start test reads.
        Console.SetOut(_screen);
        _phone = new Phone();
    }

    private string[] Lines()
    {
        // Flashes may be printed from another thread while the captured text is copied, so the
        // read holds the writer's lock.
        lock (Console.Out)
            return _screen.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
    }

    private void Type(params string[] lines)
    {
        foreach (var line in lines)
            _phone.Type(line);
    }

    /// <summary>
    /// Each duration under 400 ms becomes a dot and any longer one a dash, so "Flash 150 ms" gives
    /// '.' and "Flash 600 ms" gives '-'.
    /// </summary>
    private string Flashes() =>
        string.Concat(Lines().Where(l => l.StartsWith("Flash ")).Select(l => int.Parse(l.Split(' ')[1]) < 400 ? '.' : '-'));

    /// <summary>Waits for the given number of flashes, then long enough to see that no more follow.</summary>
    private async Task<string> FlashesAfterRun(int count)
    {
        var deadline = DateTime.Now.AddSeconds(20);
        // The 20-second deadline stops a test from hanging when too few flashes come, and the
        // caller's compare then fails.
        while (Flashes().Length < count && DateTime.Now < deadline)
            await Task.Delay(50);
        await Task.Delay(1500);
        return Flashes();
    }

    private Color Light => _phone.Page.FindByName<BoxView>("bvMorseLight").BackgroundColor;

    [Fact]
    public void Start_shows_the_morse_table_without_the_space()
    {
        var table = Lines().SkipWhile(l => l != "Morse Table").Skip(1).ToList();

        // The code table has 37 entries, so 36 rows means every entry but the space.
        Assert.Equal(36, table.Count);
        Assert.Equal("A .-", table[0]);
        Assert.Contains("0 -----", table);
    }

    [Fact]
    public async Task Play_shows_the_text_in_morse_and_blinks_it()
    {
        int lit = 0;
        _phone.Page.FindByName<BoxView>("bvMorseLight").PropertyChanged += (_, e) =>
        {
            // Only changes to white are counted, so two symbols give exactly two.
            if (e.PropertyName == nameof(BoxView.BackgroundColor) && Light == Colors.White)
                lit++;
        };

        // E is a dot and T a dash, so "Et" yields ". -" and ".-"; the lower-case t shows the text
        // is upper-cased first.
        Type("text Et", "play");

        Assert.Contains("Output: . -", Lines());
        Assert.Equal(".-", await FlashesAfterRun(2));
        Assert.Equal(2, lit);
        Assert.Equal(Colors.Transparent, Light);
    }

    [Theory]
    [InlineData("i t?", "Output: .. / -", "..-")]
    [InlineData("", "Output: ", "")]
    public async Task Play_upper_cases_skips_unknown_characters_and_gaps_words(string text, string output, string flashes)
    {
        // In Turkish, "i" upper-cases to a dotted capital I that has no code.
        CultureInfo.CurrentCulture = new CultureInfo("tr-TR");
        // In "i t?" the '?' is dropped and the space prints as '/', but the flashes read "..-"
        // because the gap is not flashed. The ".." for i shows that upper-casing ignores the
        // current culture.
        Type("text " + text, "play");

        Assert.Contains(output, Lines());
        Assert.Equal(flashes, await FlashesAfterRun(flashes.Length));
    }

    [Fact]
    public void Play_without_a_flashlight_shows_a_toast_and_leaves_the_light_off()
    {
        // The replacement flashlight reports no support and lasts until the next test's new phone
        // sets the default again.
        typeof(Flashlight).GetMethod("SetDefault", BindingFlags.NonPublic | BindingFlags.Static)!
            .Invoke(null, [new NoFlashlight()]);

        Type("text e", "play");

        Assert.Contains("Toast: Flashlight is not available", Lines());
        Assert.Equal(Colors.Transparent, Light);
    }

    private class NoFlashlight : IFlashlight
    {
        public Task<bool> IsSupportedAsync() => Task.FromResult(false);
        public Task TurnOnAsync() => Task.FromException(new FeatureNotSupportedException());
        public Task TurnOffAsync() => Task.FromException(new FeatureNotSupportedException());
    }

    [Fact]
    public async Task Sos_shows_and_blinks_sos()
    {
        Type("sos");

        Assert.Contains("Output: ... --- ...", Lines());
        Assert.Equal("...---...", await FlashesAfterRun(9));
    }

    [Fact]
    public async Task Stop_ends_the_run_after_the_lit_symbol()
    {
        Type("text so", "play");
        var deadline = DateTime.Now.AddSeconds(10);
        // The loop waits for three finished flashes with the light white again, so the first dash
        // of "o" is lit when stop is tapped.
        while ((Flashes().Length < 3 || Light != Colors.White) && DateTime.Now < deadline)
            await Task.Delay(20);

        Type("stop");

        Assert.Equal("...-", await FlashesAfterRun(4));
    }

    [Fact]
    public async Task Tapping_output_copies_it_and_shows_a_toast()
    {
        // Before any play the output is empty, so a tap copies nothing.
        Type("output");
        Assert.DoesNotContain(Lines(), l => l.StartsWith("Clipboard:") || l.StartsWith("Toast:"));

        Type("text e", "play", "output");
        await FlashesAfterRun(1);

        Assert.Equal(".", await Clipboard.GetTextAsync());
        Assert.Contains("Toast: Morse code copied to clipboard 📋", Lines());
    }

    [Fact]
    public void Arrow_puts_a_chosen_phrase_into_the_text_field()
    {
        var input = _phone.Page.FindByName<Entry>("TextInput");
        // While the sheet is open, the next typed line answers it instead of tapping the page.
        Type("text abc", "arrowdown");
        Assert.Contains("Select a common phrase", Lines());

        Type("Cancel");
        Assert.Equal("abc", input.Text);
        Type("arrowdown", "not a phrase");
        Assert.Equal("abc", input.Text);

        Type("arrowdown", Clases.Constants.TypicalWords[1]);
        Assert.Equal(Clases.Constants.TypicalWords[1], input.Text);
    }
}

/*
 * The page turns typed text or a fixed phrase into Morse, shows the dot-dash string, and blinks it
 * on the flashlight and an on-screen box. Each button handler hides the keyboard, writes the
 * converted string to Output, then awaits BlinkMorseAsync. Runs share a stop flag, a run counter
 * and a one-slot semaphore, so only one loop drives the light at a time.
 */
using Android.Widget;
using MorseBlinker.Clases;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;

namespace MorseBlinker;

public partial class MainPage : ContentPage
{

    private bool _stopRequested;
    /// <summary>
    /// Counts started runs; each run keeps its own number and compares it with this field to know
    /// whether it is still the newest.
    /// </summary>
    private int _runs;
    /// <summary>
    /// Initial count 1, so a second run waits at WaitAsync until the first releases it in finally.
    /// </summary>
    private readonly SemaphoreSlim _blinking = new(1);
    public MainPage()
    {
        InitializeComponent();

        LoadMorseTable();
    }

    private void LoadMorseTable()
    {
        // One row per table entry, except the space key, which has no symbols to show.
        var list = Constants.MorseCode.Select(x => new MorseItem
        {
            Letter = x.Key.ToString(),
            Morse = x.Value
        }).Where(x => x.Letter != " ").ToList();

        MorseTable.ItemsSource = list;
    }
    private string ConvertTextToMorse(string input)
    {
        var sb = new System.Text.StringBuilder();

        // Characters missing from the table are skipped silently. Each code gets a trailing space
        // and Trim drops the last one, so "A?B" with no '?' entry gives A's code, one space, then
        // B's code.
        foreach (char c in input.ToUpperInvariant())
        {
            if (Constants.MorseCode.TryGetValue(c, out var morse))
            {
                sb.Append(morse).Append(' ');
            }
        }

        return sb.ToString().Trim();
    }

    private async Task BlinkMorseAsync(string text)
    {
        // Cleared here, so a new run also clears any stop pressed earlier. A run that is going sees
        // that it is no longer the newest and ends after its lit symbol, before this one starts.
        _stopRequested = false;
        // Bumped before waiting on the semaphore, so the older run sees the new value at its next
        // check.
        int run = ++_runs;
        await _blinking.WaitAsync();
        string upper = text.ToUpperInvariant();

        try
        {
            for (int i = 0; i < upper.Length; i++)
            {
                char c = upper[i];
                // Timing: a dot is lit 200 ms, a dash 600 ms, and 200 ms dark follows each symbol.
                // A letter with one dot and one dash thus takes 200+200+600+200, plus the 600 ms
                // letter gap, for 1800 ms.
                if (_stopRequested || run != _runs) break;

                if (Constants.MorseCode.TryGetValue(c, out var code))
                {
                    // A space pauses only if the table has a ' ' entry; otherwise it is skipped
                    // with no pause.
                    if (c == ' ')
                    {
                        await Task.Delay(1400);
                        continue;
                    }

                    foreach (char symbol in code)
                    {
                        // Checked per symbol, so Stop or a newer run takes effect within one
                        // symbol.
                        if (_stopRequested || run != _runs) break;

                        // turn on flashlight
                        await Flashlight.TurnOnAsync();
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            bvMorseLight.BackgroundColor = Colors.White;
                        });
                        if (symbol == '.')
                            await Task.Delay(200); // dot
                        else
                            await Task.Delay(600); // dash

                        await Flashlight.TurnOffAsync();
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            bvMorseLight.BackgroundColor = Colors.Transparent;
                        });
                        await Task.Delay(200); // gap between symbols
                    }

                    await Task.Delay(600);
                }
            }
        }
        catch (Exception ex) when (ex is FeatureNotSupportedException or PermissionException)
        {
            // No flashlight, or no permission to use it.
            bvMorseLight.BackgroundColor = Colors.Transparent;
            Toast.MakeText(Android.App.Application.Context,
                "Flashlight is not available",
                ToastLength.Short).Show();
        }
        finally
        {
            // Released in finally so a waiting run proceeds after a break or a caught exception.
            _blinking.Release();
        }
    }

    private async void OnOutputTapped(object sender, TappedEventArgs e)
    {
        // An empty output copies nothing and shows no toast.
        if (!string.IsNullOrEmpty(Output.Text))
        {
            await Clipboard.SetTextAsync(Output.Text);
            Toast.MakeText(Android.App.Application.Context,
                "Morse code copied to clipboard 📋",
                ToastLength.Short).Show();
        }
    }

    private async void OnBlinkClicked(object sender, EventArgs e)
    {
        await TextInput.HideSoftInputAsync(CancellationToken.None);
        // A null entry becomes empty, so the run blinks nothing but still ends any earlier run.
        string text = TextInput.Text ?? "";

        Output.Text = ConvertTextToMorse(text);

        await BlinkMorseAsync(text);
    }

    private async void OnSosClicked(object sender, EventArgs e)
    {
        await TextInput.HideSoftInputAsync(CancellationToken.None);
        Output.Text = ConvertTextToMorse(Constants.SOS);

        await BlinkMorseAsync(Constants.SOS);
    }

    private async void OnArrowClicked(object sender, EventArgs e)
    {
        await TextInput.HideSoftInputAsync(CancellationToken.None);
        string action = await DisplayActionSheet(
            "Select a common phrase",
            "Cancel",
            null,
            Constants.TypicalWords
        );
        // The action sheet yields null when dismissed; either case leaves the text unchanged, and
        // choosing a phrase does not start blinking.
        if (action != null && action != "Cancel")
        {
            TextInput.Text = action;
        }
    }

    private void OnStopClicked(object sender, EventArgs e)
    {
        // Read only between symbols, and cleared again when the next run starts.
        _stopRequested = true;
    }
}

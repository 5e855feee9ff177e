/*
 * Adds the pulse style class to every registered tab at once and removes it after a short
 * duration, repeating on a fixed period until a shared countdown runs out. Three UI-thread timers
 * share the tab set and the countdown. After the last tab unregisters, pulsing stops. If no tab
 * registers within the reset delay, the countdown refills.
 */
using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Threading;

namespace SelmeZa.UI.Controls.DeviceBox;

public static class UnlockTabPulse
{
    public const string PULSE_CLASS = "pulse";

    // 2s, then 3 pulses every 8s
    private const int PULSES_COUNT = 3;

    private static readonly TimeSpan FIRST_PULSE_DELAY = TimeSpan.FromSeconds(2);
    private static readonly TimeSpan PULSE_PERIOD = TimeSpan.FromSeconds(8);
    private static readonly TimeSpan PULSE_DURATION = TimeSpan.FromMilliseconds(1500);
    private static readonly TimeSpan RESET_DELAY = TimeSpan.FromSeconds(2);

    private static readonly HashSet<Control> __Tabs = [];
    private static readonly DispatcherTimer __PulseTimer = new();
    private static readonly DispatcherTimer __PulseEndTimer = new() { Interval = PULSE_DURATION };
    private static readonly DispatcherTimer __ResetTimer = new() { Interval = RESET_DELAY };
    private static int __PulsesLeft = PULSES_COUNT;

    static UnlockTabPulse()
    {
        __PulseTimer.Tick += OnPulse;
        __PulseEndTimer.Tick += OnPulseEnd;
        __ResetTimer.Tick += OnReset;
    }

    public static void Register(Control tab)
    {
        // Null or already-registered tabs are ignored, so a duplicate never restarts the schedule.
        if (tab is null || !__Tabs.Add(tab)) return;

        // A tab arriving within the reset delay cancels the refill, so a spent countdown stays
        // spent.
        __ResetTimer.Stop();

        if (__PulsesLeft > 0 && !__PulseTimer.IsEnabled)
        {
            // Later pulses switch to the eight-second period in OnPulse.
            __PulseTimer.Interval = FIRST_PULSE_DELAY;
            __PulseTimer.Start();
        }
    }

    public static void Unregister(Control tab)
    {
        if (tab is null || !__Tabs.Remove(tab)) return;

        // OnPulseEnd only clears registered tabs, so a tab removed mid-pulse is cleared here.
        tab.Classes.Remove(PULSE_CLASS);

        if (__Tabs.Count == 0)
        {
            __PulseTimer.Stop();
            __ResetTimer.Start();
        }
    }

    private static void OnPulse(object? sender, EventArgs e)
    {
        __PulseTimer.Interval = PULSE_PERIOD;

        foreach (Control tab in __Tabs)
        {
            tab.Classes.Add(PULSE_CLASS);
        }

        __PulseEndTimer.Start();

        // From three, the third pulse reaches zero and stops the timer. Tabs registered afterwards
        // get no pulse until OnReset runs.
        __PulsesLeft--;
        if (__PulsesLeft <= 0)
        {
            __PulseTimer.Stop();
        }
    }

    private static void OnPulseEnd(object? sender, EventArgs e)
    {
        __PulseEndTimer.Stop();

        foreach (Control tab in __Tabs)
        {
            tab.Classes.Remove(PULSE_CLASS);
        }
    }

    private static void OnReset(object? sender, EventArgs e)
    {
        __ResetTimer.Stop();
        __PulsesLeft = PULSES_COUNT;
    }
}

using System.Collections.Generic;
using UnityEngine;

namespace Wink;

// Per-PlayerExpression clock registry. Static on purpose: expressions die with their avatar
// (no stop callback), so everything stale is swept on the next Start().

internal static class WinkAnim
{
    private static readonly Dictionary<PlayerExpression, WinkClock> _clocks = new();
    private static readonly List<PlayerExpression> _dead = new();
    private const float PreviewUpThreshold = 0.95f;

    /// <summary>
    /// A new Start on the same expression replaces its clock, so pressing the key again restarts
    /// the wink from the beginning.
    /// </summary>
    public static void Start(PlayerExpression pe, WinkStyle style,
        float leadIn = 0f, float hold = 0f, bool waitForPreviewUp = false)
    {
        // A destroyed avatar's expression lingers as a key.
        // Unity's == is the null test: sweep the destroyed ones.
        foreach (var k in _clocks.Keys)
        {
            // Keys are only collected here; removing them while enumerating the dictionary would
            // throw.
            if (k == null) _dead.Add(k);
        }
        foreach (var k in _dead) _clocks.Remove(k);
        _dead.Clear();

        // Clamped because WinkClock divides by the duration.
        float duration = Mathf.Max(0.05f, style == WinkStyle.Seductive
            ? WinkConfig.SeductiveDuration.Value : WinkConfig.NormalDuration.Value);

        _clocks[pe] = new WinkClock(style, duration, Mathf.Max(0f, leadIn), Mathf.Max(0f, hold), waitForPreviewUp);
    }

    public static void Tick(PlayerExpression pe)
    {
        if (!_clocks.TryGetValue(pe, out var clock)) return;

        // Feed the clock the vanilla blink slot's current weight and stopping state;
        // the clock is dropped once it reports it's done.
        var blink = (pe.expressions != null && WinkConfig.BlinkSlot < pe.expressions.Count) ? pe.expressions[WinkConfig.BlinkSlot] : null;
        if (!clock.Advance(Time.deltaTime, PreviewIsUp(), blink?.weight ?? 0f, blink?.stopExpressing ?? false))
            _clocks.Remove(pe);
    }

    public static bool TryGet(PlayerExpression pe, out float amount, out WinkStyle style)
    {
        if (_clocks.TryGetValue(pe, out var c))
        {
            amount = c.Amount;
            style = c.Style;
            return true;
        }

        amount = 0f;
        style = WinkStyle.Normal;
        return false;
    }
    #region Helpers

    private static bool PreviewIsUp()
    {
        var ui = PlayerExpressionsUI.instance;
        // With no UI or no shrink rect, the preview counts as up, so a waiting clock never stalls.
        return ui == null || ui.rectShrink == null || ui.rectShrink.localScale.x >= PreviewUpThreshold;
    }
    #endregion
}

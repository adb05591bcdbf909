using UnityEngine;

namespace Wink;

// A wink's timeline: optional wait for the preview, lead-in, the close-and-reopen curve,
// a hold, then a capped tail while the vanilla blink is still fading out.

internal enum WinkStyle
{
    Normal,
    Seductive,
}

internal class WinkClock
{
    /// <summary>
    /// Caps the tail at 2s so a blink weight that never settles can't keep the clock alive forever.
    /// </summary>
    private const float FadeCap = 2f;

    public WinkStyle Style { get; }
    public float Amount { get; private set; }  // 0..1 how closed (eased bell)

    private bool _waitUp;
    private float _leadIn, _timer;
    private readonly float _duration;
    private float _hold, _fade;
    /// <summary>
    /// Starts at MaxValue so the first frame compared against it always counts as falling.
    /// </summary>
    private float _prevBlink = float.MaxValue;

    public WinkClock(WinkStyle style, float duration, float leadIn, float hold, bool waitForPreviewUp)
    {
        Style = style;
        _duration = duration;
        // The timer counts down from the full duration. At 0.35s with 0.1s left, Amount = sin(pi *
        // (1 - 0.1/0.35)) ≈ 0.78.
        _timer = duration;
        _leadIn = leadIn;
        _hold = hold;
        _waitUp = waitForPreviewUp;
    }

    /// <summary>
    /// Returns false once finished; the caller then drops the clock.
    /// </summary>
    public bool Advance(float dt, bool previewUp, float blinkWeight, bool blinkStopping)
    {
        // Must run on EVERY exit path, not just the fade one, so the fade check always
        // compares against the previous frame's blink weight.
        float prevBlink = _prevBlink;
        _prevBlink = blinkWeight;

        // Waiting for the bottom preview to rise. Holds at 0 till the preview is fully up,
        // so the wink isn't played while it is still off screen.
        if (_waitUp)
        {
            if (!previewUp) { Amount = 0f; return true; }
            _waitUp = false;
        }
        // The lead-in starts counting only after the preview is up, because the wait check above
        // returns first.
        if (_leadIn > 0f)
        {
            _leadIn -= dt;
            Amount = 0f;
            return true;
        }

        if (_timer > 0f)
        {
            _timer -= dt;
            if (_timer > 0f)
            {
                Amount = Mathf.Sin(Mathf.PI * (1f - _timer / _duration));
                return true;
            }
            // On the frame the timer crosses zero, the code falls straight through to the hold, so
            // no frame is spent at the curve's end.
            Amount = 0f;
        }

        if (_hold > 0f)
        {
            _hold -= dt;
            Amount = 0f;
            return true;
        }

        Amount = 0f;
        _fade += dt;
        // Stays alive only while the vanilla blink is still falling, so the blink slot keeps being
        // subtracted until it has faded.
        return _fade < FadeCap && WinkBlend.BlinkStillFading(blinkWeight, prevBlink, blinkStopping);
    }
}

/*
 * A Harmony postfix on BlendEyeSettings that rewrites the returned EyeSettings in place, but only
 * while this expression has a running wink clock and WinkSetupPatch has captured the closed
 * reference. It totals every slot's weight and takes the blink slot's weight and its eye for this
 * side. It converts both to LidPose and lets WinkBlend remove the blink's share and close toward
 * WinkState.Closed. It then copies the five lid and pupil fields back.
 */
using HarmonyLib;

namespace Wink;

// Reshapes the blend vanilla already produced (curves, spring, pupil jitter all stay intact).

[HarmonyPatch(typeof(PlayerExpression), "BlendEyeSettings")]
internal static class WinkBlendPatch
{
    [HarmonyPostfix]
    public static void Postfix(PlayerExpression __instance, bool isLeft, EyeSettings __result)
    {
        if (!WinkAnim.TryGet(__instance, out float amount, out var style)) return;

        var closed = WinkState.Closed;
        if (closed == null || __result == null) return;

        var exprs = __instance.expressions;
        int blinkSlot = WinkConfig.BlinkSlot;
        if (exprs == null || blinkSlot >= exprs.Count) return;

        float totalWeight = 0f;
        // This sum includes the blink slot, and SubtractBlink uses it to undo the weighted
        // average.
        for (int i = 0; i < exprs.Count; i++) totalWeight += exprs[i].weight;

        var blinkEye = isLeft ? exprs[blinkSlot]?.leftEye : exprs[blinkSlot]?.rightEye;
        // With no eye on this side, a weight of 0 makes SubtractBlink return without changing the
        // pose.
        float blinkWeight = blinkEye != null ? exprs[blinkSlot].weight : 0f;

        var pose = Read(__result);
        var blink = blinkEye != null ? Read(blinkEye) : default;

        // The math lives in WinkBlend.
        WinkBlend.Apply(ref pose, in blink, blinkWeight, totalWeight, Read(closed), amount,
            isLeft == WinkConfig.WinkLeftEye.Value,
            style == WinkStyle.Seductive, WinkConfig.SultryLid.Value);

        Write(in pose, __result);
    }

    private static LidPose Read(EyeSettings e) => new()
    {
        UpperClosed = e.upperLidClosedPercent, LowerClosed = e.lowerLidClosedPercent,
        UpperAngle = e.upperLidAngle, LowerAngle = e.lowerLidAngle, Pupil = e.pupilSize,
    };

    private static void Write(in LidPose p, EyeSettings e)
    {
        e.upperLidClosedPercent = p.UpperClosed;
        e.lowerLidClosedPercent = p.LowerClosed;
        e.upperLidAngle = p.UpperAngle;
        e.lowerLidAngle = p.LowerAngle;
        e.pupilSize = p.Pupil;
    }
}

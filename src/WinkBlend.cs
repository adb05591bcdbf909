using UnityEngine;

namespace Wink;

// The eye math with the Unity glue stripped out. Since the blink slot (index 4) is
// blended into the vanilla result, its share is taken back out before the wink is applied.

internal struct LidPose
{
    public float UpperClosed, LowerClosed;
    public float UpperAngle, LowerAngle;
    public float Pupil;
}

internal static class WinkBlend
{
    /// <summary>
    /// Weights at or below 0.5 count as negligible. This also avoids dividing by a near-zero rest.
    /// </summary>
    private const float MinWeight = 0.5f;

    /// Remove the blink slot's weighted share from the blended pose.
    public static void SubtractBlink(ref LidPose pose, in LidPose blink, float blinkWeight, float totalWeight)
    {
        float rest = totalWeight - blinkWeight;
        if (blinkWeight <= MinWeight || rest <= MinWeight) return;

        // Undoes a weighted mean. With total 150, blink 50 at 100 and pose 60: (60*150 -
        // 100*50)/100 = 40.
        pose.UpperClosed = (pose.UpperClosed * totalWeight - blink.UpperClosed * blinkWeight) / rest;
        pose.LowerClosed = (pose.LowerClosed * totalWeight - blink.LowerClosed * blinkWeight) / rest;
        pose.UpperAngle  = (pose.UpperAngle  * totalWeight - blink.UpperAngle  * blinkWeight) / rest;
        pose.LowerAngle  = (pose.LowerAngle  * totalWeight - blink.LowerAngle  * blinkWeight) / rest;
        pose.Pupil       = (pose.Pupil       * totalWeight - blink.Pupil       * blinkWeight) / rest;
    }

    /// Close the lids by `amount`.
    /// The winking eye also takes the closed pose's lid angles and pupil size; the other eye
    /// only half-closes its lids, and only for the seductive style.
    public static void Wink(ref LidPose pose, in LidPose closed, float amount, bool winkEye, bool seductive, float sultryLid)
    {
        // closing drives how closed the lids are; squeeze also pulls angles and pupil toward the
        // closed pose, but only on the winking eye.
        float closing = winkEye ? amount : (seductive ? amount * sultryLid : 0f);
        float squeeze = winkEye ? amount : 0f;

        pose.UpperClosed = Mathf.Lerp(pose.UpperClosed, closed.UpperClosed, closing);
        pose.LowerClosed = Mathf.Lerp(pose.LowerClosed, closed.LowerClosed, closing);
        pose.UpperAngle  = Mathf.Lerp(pose.UpperAngle,  closed.UpperAngle,  squeeze);
        pose.LowerAngle  = Mathf.Lerp(pose.LowerAngle,  closed.LowerAngle,  squeeze);
        pose.Pupil       = Mathf.Lerp(pose.Pupil,       closed.Pupil,       squeeze);
    }

    public static void Apply(ref LidPose pose, in LidPose blink, float blinkWeight, float totalWeight,
        in LidPose closed, float amount, bool winkEye, bool seductive, float sultryLid)
    {
        // Subtracts even at amount 0, so the blink fallback never shows on a face whose wink is
        // still running.
        SubtractBlink(ref pose, in blink, blinkWeight, totalWeight);
        if (amount <= 0f) return;
        Wink(ref pose, in closed, amount, winkEye, seductive, sultryLid);
    }

    /// Whether the vanilla blink is still on its way out: stopping, not yet negligible,
    /// and lower than the previous frame.
    public static bool BlinkStillFading(float blinkWeight, float previousWeight, bool blinkStopping)
        => blinkStopping && blinkWeight > MinWeight && blinkWeight < previousWeight;
}

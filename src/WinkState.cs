/*
 * Holds one closed-eye reference shared by every avatar. The first expression list that yields a
 * non-null eye is scanned, and the eye with the largest upper-lid closed percent is copied into
 * Closed; later calls return at once. WinkBlendPatch uses Closed as the target pose and draws no
 * wink while it is null.
 */
using System.Collections.Generic;

namespace Wink;

// Picks the eye settings with the highest upper-lid closed percentage across all
// expressions and keeps a copy of them as the closed-eye reference.

internal static class WinkState
{
    internal static EyeSettings Closed;

    internal static void EnsureClosed(List<ExpressionSettings> expressions)
    {
        // Nothing here clears Closed, so avatars created later reuse the first snapshot.
        if (Closed != null || expressions == null) return;

        // Starting at negative infinity lets any real percentage, even 0, win the first
        // comparison.
        float worst = float.NegativeInfinity;
        EyeSettings source = null;

        foreach (var es in expressions)
        {
            if (es == null) continue;

            // Check both eyes - an authored face could close them asymmetrically.
            EyeSettings[] both = { es.leftEye, es.rightEye };
            foreach (var e in both)
            {
                if (e == null) continue;
                // Strict greater-than keeps the first eye found on a tie. For example, if both
                // eyes are at 100, the left eye of the earliest expression is picked.
                if (e.upperLidClosedPercent > worst)
                {
                    worst = e.upperLidClosedPercent;
                    source = e;
                }
            }
        }

        // If every entry or eye is null, Closed stays null and the next call scans again.
        if (source != null) Closed = Copy(source);
    }

    /// <summary>
    /// This builds a new object field by field, so later changes to the source's fields don't alter
    /// the reference.
    /// </summary>
    private static EyeSettings Copy(EyeSettings s) => new EyeSettings
    {
        upperLidAngle = s.upperLidAngle,
        upperLidClosedPercent = s.upperLidClosedPercent,
        upperLidClosedPercentJitterAmount = s.upperLidClosedPercentJitterAmount,
        upperLidClosedPercentJitterSpeed = s.upperLidClosedPercentJitterSpeed,
        lowerLidAngle = s.lowerLidAngle,
        lowerLidClosedPercent = s.lowerLidClosedPercent,
        lowerLidClosedPercentJitterAmount = s.lowerLidClosedPercentJitterAmount,
        lowerLidClosedPercentJitterSpeed = s.lowerLidClosedPercentJitterSpeed,
        pupilSize = s.pupilSize,
        pupilSizeJitterAmount = s.pupilSizeJitterAmount,
        pupilSizeJitterSpeed = s.pupilSizeJitterSpeed,
        pupilPositionJitter = s.pupilPositionJitter,
        pupilPositionJitterAmount = s.pupilPositionJitterAmount,
        pupilOffsetRotationX = s.pupilOffsetRotationX,
        pupilOffsetRotationY = s.pupilOffsetRotationY,
    };
}

/*
 * A postfix on PlayerExpression.Start that has WinkState capture the shared closed-eye reference
 * and logs the expression count and wink key once. It also writes the configured eyelid speed into
 * the four lid-angle springs of the avatar being started.
 */
using HarmonyLib;

namespace Wink;

// Snapshot closed eyes + tune springs once per avatar, after every expression is built.

[HarmonyPatch(typeof(PlayerExpression), "Start")]
internal static class WinkSetupPatch
{
    /// <summary>
    /// This is static, so the message appears only for the first expression list seen.
    /// </summary>
    private static bool _logged;

    [HarmonyPostfix]
    public static void Postfix(PlayerExpression __instance)
    {
        var exprs = __instance.expressions;
        if (exprs == null) return;

        WinkState.EnsureClosed(exprs);

        if (!_logged)
        {
            _logged = true;
            WinkPlugin.Log.LogInfo($"[Wink] {exprs.Count} expressions, wink on {WinkConfig.WinkKey.Value}");
        }

        float spd = WinkConfig.EyelidSpeed.Value;
        SetSpeed(__instance.leftUpperLidClosedAngle, spd);
        SetSpeed(__instance.leftLowerLidClosedAngle, spd);
        SetSpeed(__instance.rightUpperLidClosedAngle, spd);
        SetSpeed(__instance.rightLowerLidClosedAngle, spd);
    }

    private static void SetSpeed(SpringFloat spring, float spd)
    {
        if (spring != null) spring.speed = spd;
    }
}

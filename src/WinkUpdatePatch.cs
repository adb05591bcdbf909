using HarmonyLib;
using UnityEngine;

namespace Wink;

// Reads the wink key, drives the clocks, and keeps the base expression slot alive at full
// weight while a wink (or the preview's wink) is running.

[HarmonyPatch(typeof(PlayerExpression), "Update")]
internal static class WinkUpdatePatch
{
    private const float HeldFaceMinWeight = 5f;
    private const float KeepAliveTimer = 0.1f;

    [HarmonyPostfix]
    public static void Postfix(PlayerExpression __instance)
    {
        var exprs = __instance.expressions;
        if (exprs == null || exprs.Count == 0) return;

        // Only the local player's live avatar (not a menu avatar) takes the key.
        var visuals = __instance.playerVisuals;

        // The last check excludes PlayerExpression instances that aren't the avatar's own main
        // one, such as the preview face.
        bool localLive = __instance.isLocal
            && visuals != null
            && !visuals.isMenuAvatar
            && __instance.playerAvatar != null
            && __instance == __instance.playerAvatar.playerExpression;

        // Skipped while a menu page is open or a text box has focus, so typing a 4 doesn't wink.
        if (localLive && MenuManager.instance != null
            && !MenuManager.instance.currentMenuPage
            && SemiFunc.NoTextInputsActive()
            && Input.GetKeyDown(WinkConfig.WinkKey.Value))
        {
            var chosen = WinkConfig.Style.Value == WinkConfig.StyleSeductive
                ? WinkStyle.Seductive : WinkStyle.Normal;

            WinkAnim.Start(__instance, chosen);

            // Play it on the preview too. It holds open first, winks, then stays open for a beat:
            // a wink is only ~0.5s, too fast to read on that small preview otherwise.
            var ui = PlayerExpressionsUI.instance;
            if (ui != null)
            {
                // Shrinks the preview back up first. Its clock waits for the scale to reach 0.95
                // before the lead-in starts counting.
                ui.ShrinkReset();
                if (ui.playerExpression != null)
                    WinkAnim.Start(ui.playerExpression, chosen,
                        WinkConfig.PreviewLeadIn.Value, WinkConfig.PreviewHold.Value,
                        waitForPreviewUp: true);
            }

            // Other players get it via RPC (plus a blink fallback for those without the mod).
            // Visual-only avatars don't send.
            if (!__instance.onlyVisualRepresentation)
                WinkNet.Send(__instance.playerAvatar, chosen);
        }

        // Advance the clock BEFORE reading it.
        WinkAnim.Tick(__instance);
        bool animating = WinkAnim.TryGet(__instance, out float amount, out var style);

        // While the preview's wink is running, keep the preview from shrinking away.
        bool previewHold = false;
        var previewUi = PlayerExpressionsUI.instance;
        if (previewUi != null && previewUi.playerExpression != null &&
            WinkAnim.TryGet(previewUi.playerExpression, out _, out _))
        {
            // The local avatar also resets it, since the preview's own Update may not run every
            // frame.
            if (previewUi.playerExpression == __instance || localLive) previewUi.ShrinkReset();
            previewHold = localLive;
        }

        if (!animating && !previewHold) return;

        // Keeps the base expression from timing out while the wink runs.
        exprs[0].timer = Mathf.Max(exprs[0].timer, KeepAliveTimer);

        float other = 0f;
        // Index 0 and the blink slot are left out. If the rest sum below 5, no other face is
        // shown, so the base face is pinned to 100.
        for (int i = 1; i < exprs.Count; i++)
        {
            if (i != WinkConfig.BlinkSlot) other += exprs[i].weight;
        }

        if (other < HeldFaceMinWeight) exprs[0].weight = 100f;

        if (animating && visuals != null && style == WinkStyle.Seductive)
            visuals.HeadTiltOverride(WinkConfig.HeadTilt.Value * amount);
    }
}

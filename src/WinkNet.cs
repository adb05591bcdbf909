using HarmonyLib;
using Photon.Pun;
using UnityEngine;

namespace Wink;

// RPC + one-eyed-blink fallback for people without the mod.

/// Only sends when in a room with at least one other player.
internal class WinkNet : MonoBehaviour
{
    private const float BlinkSeconds = 0.3f;
    private static float _blinkStopAt;

    public static void Send(PlayerAvatar avatar, WinkStyle style)
    {
        // Returns before the blink fallback too, so solo play gets no blink.
        if (!PhotonNetwork.InRoom || PhotonNetwork.CurrentRoom.PlayerCount <= 1) return;

        PunManager.instance.photonView.RPC(nameof(WinkRPC), RpcTarget.Others,
            SemiFunc.PhotonViewIDPlayerAvatarLocal(), (int)style);

        // An unmodded player can't see the wink, so they get a short blink.
        // Skipped if the local face is already holding that expression.
        if (WinkConfig.BlinkForOthers.Value && !HoldingBlink(avatar))
        {
            // The stop time is kept in one static field, so a second wink within 0.3s pushes the
            // stop out.
            avatar.PlayerExpressionSet(WinkConfig.BlinkSlot, 100f);
            _blinkStopAt = Time.time + BlinkSeconds;
        }
    }

    private static bool HoldingBlink(PlayerAvatar avatar)
    {
        var pe = avatar.playerExpression;
        return pe != null && pe.expressions != null
            && WinkConfig.BlinkSlot < pe.expressions.Count
            && pe.expressions[WinkConfig.BlinkSlot].isExpressing;
    }
    [PunRPC]
    public void WinkRPC(int _avatarViewID, int _style, PhotonMessageInfo _info = default)
    {
        var avatar = SemiFunc.PlayerAvatarGetFromPhotonID(_avatarViewID);
        if (avatar == null || avatar.playerExpression == null) return;

        // Drops the RPC unless the sender owns the avatar's view, so no one can wink someone
        // else's avatar.
        if (_info.Sender == null || avatar.photonView == null || avatar.photonView.Owner != _info.Sender)
            return;

        WinkAnim.Start(avatar.playerExpression,
            _style == (int)WinkStyle.Seductive ? WinkStyle.Seductive : WinkStyle.Normal);
    }

    private void Update()
    {
        // 0 means nothing is pending.
        if (_blinkStopAt > 0f && Time.time >= _blinkStopAt)
        {
            _blinkStopAt = 0f;
            var local = PlayerAvatar.instance;
            // Leave the blink alone if the face is holding it.
            if (local != null && !HoldingBlink(local))
                local.PlayerExpressionStop(WinkConfig.BlinkSlot);
        }
    }
}

[HarmonyPatch(typeof(PunManager), "Awake")]
internal static class PunManagerWinkPatch
{
    [HarmonyPostfix]
    public static void Postfix(PunManager __instance)
    {
        // Guards against adding a second WinkNet if Awake runs again on the same object.
        if (__instance.GetComponent<WinkNet>() == null)
            __instance.gameObject.AddComponent<WinkNet>();
    }
}

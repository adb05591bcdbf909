/*
 * Declares and binds the mod's BepInEx config entries as static fields that every patch reads.
 * Init must run before any other Wink code touches them, or those reads hit null fields;
 * WinkPlugin.Awake calls it before PatchAll. BlinkSlot is the expression index treated as the
 * vanilla closed-eyes face. The two style strings are the values the Style list accepts.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace Wink;

internal static class WinkConfig
{
    /// <summary>
    /// Index 4 is used wherever the blink is touched: its weight is subtracted in WinkBlend, it is
    /// set for unmodded players in WinkNet, and WinkUpdatePatch skips it when summing other
    /// weights.
    /// </summary>
    public const int BlinkSlot = 4;

    public const string StyleNormal = "Normal";
    public const string StyleSeductive = "Seductive";

    public static ConfigEntry<KeyCode> WinkKey;
    /// <summary>
    /// Stored as a string. WinkUpdatePatch compares it with StyleSeductive, so any other value
    /// plays Normal.
    /// </summary>
    public static ConfigEntry<string> Style;
    public static ConfigEntry<bool> BlinkForOthers;
    public static ConfigEntry<bool> WinkLeftEye;
    /// <summary>
    /// WinkAnim.Start clamps these to at least 0.05 seconds, which is below both ranges' floors.
    /// </summary>
    public static ConfigEntry<float> NormalDuration, SeductiveDuration;
    /// <summary>
    /// EyelidSpeed is written into the lid springs in each PlayerExpression.Start postfix, so a
    /// change reaches only expressions started afterward. SultryLid scales the non-winking eye's
    /// closing. HeadTilt is multiplied by the current wink amount each frame.
    /// </summary>
    public static ConfigEntry<float> EyelidSpeed, SultryLid, HeadTilt;
    /// <summary>
    /// Only the preview's clock is given these values; the avatar's own clock and clocks started by
    /// RPC use zero lead-in and hold.
    /// </summary>
    public static ConfigEntry<float> PreviewLeadIn, PreviewHold;

    public static void Init(ConfigFile config)
    {
        WinkKey = config.Bind(
            "Wink", "Wink key", KeyCode.Alpha4,
            "Key that plays the wink. This is a NEW expression on its own key, " +
            "nothing the game ships with is changed: the inventory keys (1-3) and the six vanilla " +
            "expression keys (5-0) stay exactly as they are. Default is Alpha4, which is Unity's " +
            "name for the 4 key on the number row (not the numpad). Pick which wink it plays with " +
            "the 'Wink style' setting.");
        Style = config.Bind(
            "Wink", "Wink style", StyleNormal,
            new ConfigDescription(
                "Normal is a quick close-and-reopen. Seductive is slower - the other eye goes half-lidded and the head tilts.",
                new AcceptableValueList<string>(StyleNormal, StyleSeductive)));
        BlinkForOthers = config.Bind("Wink", "Blink for unmodded players", true,
            "Also flash the vanilla closed-eyes face for a split second so players WITHOUT the mod " +
            "see a quick blink instead of nothing. Players with the mod always see the real one-eyed wink.");
        WinkLeftEye = config.Bind("Wink", "Wink the left eye", false,
            "Close the LEFT eye instead of the right.");

        NormalDuration = config.Bind(
            "Wink", "Normal wink duration", 0.35f,
            new ConfigDescription(
                "Seconds for the normal wink's close-and-reopen.",
                new AcceptableValueRange<float>(0.15f, 1.0f)));
        SeductiveDuration = config.Bind(
            "Wink", "Seductive wink duration", 0.70f,
            new ConfigDescription(
                "Seconds for the seductive wink's close-and-reopen. Higher = slower, more deliberate.",
                new AcceptableValueRange<float>(0.20f, 2.0f)));
        EyelidSpeed = config.Bind(
            "Wink", "Eyelid speed", 18f,
            new ConfigDescription(
                "Eyelid spring smoothing (vanilla 20). Lower is softer.",
                new AcceptableValueRange<float>(8f, 60f)));
        SultryLid = config.Bind(
            "Wink", "Sultry lid", 0.40f,
            new ConfigDescription(
                "Seductive wink only: how far the OTHER eye half-closes (bedroom eyes). 0 = wide open.",
                new AcceptableValueRange<float>(0f, 0.85f)));
        HeadTilt = config.Bind(
            "Wink", "Head tilt", 10f,
            new ConfigDescription(
                "Seductive wink only: head tilt in degrees (sign flips direction). 0 = none.",
                new AcceptableValueRange<float>(-25f, 25f)));
        PreviewLeadIn = config.Bind(
            "Wink", "Preview lead-in", 0.5f,
            new ConfigDescription(
                "Seconds the bottom preview holds your face open AFTER it has fully risen, before " +
                "the wink plays. The wink already waits for the preview to finish rising; this is " +
                "the extra beat on top of that. Preview only - the wink others see in-world stays instant.",
                new AcceptableValueRange<float>(0f, 3f)));
        PreviewHold = config.Bind(
            "Wink", "Preview hold", 0.9f,
            new ConfigDescription(
                "Seconds the bottom preview lingers after the wink finishes, before it settles back. " +
                "Preview only - your in-world wink is unaffected.",
                new AcceptableValueRange<float>(0f, 3f)));
    }
}

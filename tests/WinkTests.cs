// One test a job, through the plug-in as the loader and the game join it (Scene from example/),
// then the rules those jobs rest on. They share statics and Harmony patches: one at a time.
using System;
using System.IO;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using Wink.Example;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Wink.Tests;

// The plug-in, loaded once as the loader loads it, and what it logged meanwhile.
public class LoadedPlugin
{
    public readonly WinkPlugin Plugin;
    public readonly string Log;

    /// <summary>
    /// Built once for every test in the "Game" collection; the console is swapped for a
    /// StringWriter around the load, so whatever the plug-in's logger writes with Console.WriteLine
    /// during Awake ends up in Log instead of the test output.
    /// </summary>
    public LoadedPlugin()
    {
        var console = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        // The finally restores the real console even if loading throws, so later tests don't write
        // into the discarded writer.
        try { Plugin = Scene.LoadPlugin(); }
        finally { Console.SetOut(console); }
        Log = log.ToString();
    }
}

/// <summary>
/// Every class marked [Collection("Game")] shares this one LoadedPlugin, so the plug-in is loaded
/// once, before the first such test runs.
/// </summary>
[CollectionDefinition("Game")]
public class GameCollection : ICollectionFixture<LoadedPlugin> { }

[Collection("Game")]
public class JobTests(LoadedPlugin loaded) : IDisposable
{
    private const float Frame = Scene.FrameSeconds;
    /// <summary>
    /// xunit builds a new JobTests for each test, so each test gets a fresh Scene; its constructor
    /// clears the outbox, sets up a two-player room and clears text input.
    /// </summary>
    private readonly Scene _scene = new();
    private PlayerExpression Face => _scene.Local.playerExpression;
    private ExpressionSettings Blink => Face.expressions[Scene.ClosedEyesSlot];

    // Puts back the settings that tests change.
    public void Dispose()
    {
        // The config entries are statics shared by all tests, so a value left changed here would
        // carry into the next test.
        WinkConfig.Style.Value = WinkConfig.StyleNormal;
        WinkConfig.WinkLeftEye.Value = false;
        WinkConfig.BlinkForOthers.Value = true;
        WinkConfig.NormalDuration.Value = 0.35f;
        WinkConfig.PreviewHold.Value = 0.9f;
    }

    [Fact]
    public void LoadingBindsSettingsPatchesAndLogs()
    {
        Assert.Contains("Wink v1.0.3 loaded", loaded.Log);
        Assert.Equal(HideFlags.HideAndDontSave, loaded.Plugin.gameObject.hideFlags);
        // Loaded values: key Alpha4, normal style and eyelid speed 18, not the vanilla spring
        // speed of 20 that PlayerExpression.Start sets.
        Assert.Equal((KeyCode.Alpha4, WinkConfig.StyleNormal, 18f),
            (WinkConfig.WinkKey.Value, WinkConfig.Style.Value, WinkConfig.EyelidSpeed.Value));
        // The scene's faces ran the patched Start, whose postfix retunes the springs.
        Assert.Equal(18f, Face.leftUpperLidClosedAngle.speed);
    }

    [Fact]
    public void SetupCopiesTheMostClosedEyeAndTunesTheSprings()
    {
        WinkState.Closed = null;
        // The Closed field is cleared before a second Scene is built, so a value found afterwards
        // must come from this scene's setup.
        var face = new Scene().Local.playerExpression;
        // Slot 4's right eye (upper 100 against the left's 90) is the most closed; NotSame checks
        // that Closed is a copy, not the same object.
        var mostClosed = face.expressions[Scene.ClosedEyesSlot].rightEye;
        var closed = WinkState.Closed;
        Assert.NotSame(mostClosed, closed);
        Assert.Equal((mostClosed.upperLidClosedPercent, mostClosed.upperLidAngle, mostClosed.pupilSize),
            (closed.upperLidClosedPercent, closed.upperLidAngle, closed.pupilSize));
        foreach (var spring in new[] { face.leftUpperLidClosedAngle, face.leftLowerLidClosedAngle,
                     face.rightUpperLidClosedAngle, face.rightLowerLidClosedAngle })
            Assert.Equal(WinkConfig.EyelidSpeed.Value, spring.speed);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void KeyPlaysTheNormalWinkOnTheConfiguredEye(bool leftEye)
    {
        WinkConfig.WinkLeftEye.Value = leftEye;
        var baseFace = Face.expressions[0];
        // The base face starts at 60, so the later assert shows the wink puts it back to 100 with
        // a 0.1 s timer, even though Update counts timers down every frame.
        baseFace.weight = 60f;
        _scene.Frame(KeyCode.Alpha4);
        // One keyed frame plus Play, which rounds to whole frames, lands at about 0.175 s, the
        // middle of the default 0.35 s wink.
        _scene.Play(0.175f - Frame);
        Assert.True(Scene.Upper(Face, leftEye) > 95f);
        // The blink fallback is at full weight, yet its share is taken out of the other eye.
        Assert.Equal(100f, Blink.weight);
        // Slot 0's eyes are all 0, so the other eye must read 0 once the blink's share is taken
        // out of the blend.
        Assert.Equal(0f, Scene.Upper(Face, !leftEye), 3);
        Assert.Equal((100f, 0.1f), (baseFace.weight, baseFace.timer));
        _scene.Play(0.2f);
        Assert.Equal(0f, Scene.Upper(Face, leftEye), 3);
    }

    [Fact]
    public void SeductiveWinkIsSlowerHalfClosesTheOtherEyeAndTiltsTheHead()
    {
        WinkConfig.Style.Value = WinkConfig.StyleSeductive;
        _scene.Frame(KeyCode.Alpha4);
        // At its middle, where a normal wink has ended; then off the peak, where amount is below 1.
        _scene.Play(0.35f - Frame);
        Assert.True(Scene.Upper(Face, false) > 95f);
        _scene.Play(0.15f);
        Assert.True(WinkAnim.TryGet(Face, out float amount, out _));
        // The open eye is expected at SultryLid × amount × the copied closed upper lid, to two
        // decimals.
        Assert.Equal(WinkConfig.SultryLid.Value * amount * WinkState.Closed.upperLidClosedPercent, Scene.Upper(Face, true), 2);
        Assert.Equal(WinkConfig.HeadTilt.Value * amount, Face.playerVisuals.headTilt, 3);
    }

    [Theory]
    [InlineData("menu page")]
    [InlineData("text box")]
    [InlineData("menu avatar")]
    [InlineData("not the avatar's main face")]
    public void KeyIsIgnored(string where)
    {
        var face = Face;
        switch (where)
        {
            // Each case trips a different guard; the default swaps the avatar's main face, so the
            // captured face is no longer it.
            case "menu page": _scene.Menu.currentMenuPage = new GameObject("Settings").AddComponent<MenuPage>(); break;
            case "text box": SemiFunc.textInputActive = true; break;
            case "menu avatar": face.playerVisuals.isMenuAvatar = true; break;
            default: _scene.Local.playerExpression = new GameObject("Main face").AddComponent<PlayerExpression>(); break;
        }
        _scene.Frame(KeyCode.Alpha4);
        Assert.False(WinkAnim.TryGet(face, out _, out _));
        Assert.Empty(PhotonNetwork.Outbox);
    }

    [Fact]
    public void PreviewWinksOnceRisenAndLedInAndIsKeptUpMeanwhile()
    {
        WinkConfig.PreviewHold.Value = 3f;
        var preview = _scene.Preview;
        var face = preview.playerExpression;
        _scene.Frame(KeyCode.Alpha4);
        // The preview starts at scale 0 and grows by 1/15 a frame (deltaTime / 0.25 s), so this
        // loop runs about 15 frames, with amount held at 0 throughout.
        while (preview.rectShrink.localScale.x < 0.95f)
        {
            Assert.True(WinkAnim.TryGet(face, out float waiting, out _));
            Assert.Equal(0f, waiting);
            _scene.Frame();
        }
        // Stopping 0.05 s short of the lead-in leaves the amount at 0.
        _scene.Play(WinkConfig.PreviewLeadIn.Value - 0.05f);
        Assert.True(WinkAnim.TryGet(face, out float leadIn, out _));
        Assert.Equal(0f, leadIn);
        _scene.Play(0.15f);
        Assert.True(Scene.Upper(face, false) > 50f);
        // Past the 3 s after which a preview left alone shrinks away, with the wink still holding.
        _scene.Play(2.9f);
        Assert.True(WinkAnim.TryGet(face, out _, out _));
        // Scale 1 after more than 3 s shows the preview was kept up rather than left to shrink.
        Assert.Equal(1f, preview.rectShrink.localScale.x);
    }

    [Fact]
    public void WinkIsSentWithAShortBlinkForUnmoddedPlayers()
    {
        WinkConfig.Style.Value = WinkConfig.StyleSeductive;
        _scene.Frame(KeyCode.Alpha4);
        // Exactly one RPC: on PunManager's view (1000), to Others, carrying the local avatar's
        // view id (1) and the style as an int.
        var rpc = Assert.Single(PhotonNetwork.Outbox);
        Assert.Equal((PunManager.instance.photonView.ViewID, "WinkRPC", RpcTarget.Others), (rpc.ViewID, rpc.Method, rpc.Target));
        Assert.Equal(new object[] { _scene.Local.photonView.ViewID, (int)WinkStyle.Seductive }, rpc.Args);
        Assert.Equal((100f, false), (Blink.weight, Blink.stopExpressing));
        // Counted in frames: 16 frames (about 0.27 s) in, the blink is not yet stopping; 22 frames
        // (about 0.37 s) in, it is.
        _scene.Play(0.25f);
        Assert.False(Blink.stopExpressing);
        _scene.Play(0.1f);
        Assert.True(Blink.stopExpressing);
    }

    [Theory]
    [InlineData("blink held", true)]
    [InlineData("alone", false)]
    [InlineData("blink off", true)]
    [InlineData("visual only", false)]
    public void SendingLeavesTheBlinkAlone(string setup, bool sent)
    {
        // The wink is sent when the blink is held or BlinkForOthers is off, and not when the
        // player is alone or the face is only visual; in every case the blink weight is kept and
        // no stop is set.
        switch (setup)
        {
            case "blink held": Blink.isExpressing = true; Blink.weight = 100f; break;
            case "alone": PhotonNetwork.CurrentRoom.PlayerCount = 1; break;
            case "blink off": WinkConfig.BlinkForOthers.Value = false; break;
            default: Face.onlyVisualRepresentation = true; break;
        }
        float weight = Blink.weight;
        _scene.Frame(KeyCode.Alpha4);
        _scene.Play(0.4f);
        Assert.Equal(sent ? 1 : 0, PhotonNetwork.Outbox.Count);
        Assert.Equal((weight, false), (Blink.weight, Blink.stopExpressing));
    }

    [Theory]
    [InlineData("owner", true)]
    [InlineData("another player", false)]
    [InlineData("no sender", false)]
    public void WinkIsReceivedFromTheAvatarsOwnerOnly(string from, bool winks)
    {
        var sender = from switch { "owner" => _scene.Other, "another player" => new Player(3), _ => null };
        var face = _scene.Remote.playerExpression;
        // With no sender on a view that has no owner either, the two would match.
        if (sender == null) _scene.Remote.photonView.Owner = null;
        // Arrives on PunManager's view as the network would hand it in, naming the remote avatar's
        // view (2).
        PunManager.instance.photonView.Receive(sender, "WinkRPC", _scene.Remote.photonView.ViewID, (int)WinkStyle.Seductive);
        _scene.Play(0.35f);
        Assert.Equal(winks, WinkAnim.TryGet(face, out _, out var style) && style == WinkStyle.Seductive);
        Assert.Equal(winks, Scene.Upper(face, false) > 95f);
    }

    [Fact]
    public void KeyAgainRestartsTheWink()
    {
        _scene.Frame(KeyCode.Alpha4);
        _scene.Play(0.15f);
        _scene.Frame(KeyCode.Alpha4);
        Assert.True(WinkAnim.TryGet(Face, out float amount, out _));
        // A second press restarts the clock: one frame in, the amount is sin(π × 0.0167 / 0.35) ≈
        // 0.149.
        Assert.Equal(MathF.Sin(MathF.PI * Frame / 0.35f), amount, 3);
    }

    [Fact]
    public void DurationIsClampedToFiftyMilliseconds()
    {
        WinkConfig.NormalDuration.Value = 0.01f;
        _scene.Frame(KeyCode.Alpha4);
        Assert.True(WinkAnim.TryGet(Face, out float amount, out _));
        // 0.01 s is raised to 0.05 s, so one frame in gives sin(π / 3) ≈ 0.866.
        Assert.Equal(MathF.Sin(MathF.PI * Frame / 0.05f), amount, 3);
    }
}

public class RuleTests
{
    [Fact]
    public void ClockWaitsForThePreviewLeadsInCurvesHoldsThenEnds()
    {
        // The steps trace the stages: one second with the preview down, then a 0.5 s lead-in in
        // quarters at amount 0, the curve's middle at 1, its end at 0 while the clock is still
        // alive, and false a quarter later.
        var clock = new WinkClock(WinkStyle.Normal, 1f, leadIn: 0.5f, hold: 0.5f, waitForPreviewUp: true);
        Assert.True(clock.Advance(1f, previewUp: false, 0f, false));
        Assert.True(clock.Advance(0.25f, true, 0f, false));
        Assert.True(clock.Advance(0.25f, true, 0f, false));
        Assert.Equal(0f, clock.Amount);
        Assert.True(clock.Advance(0.5f, true, 0f, false));
        Assert.Equal(1f, clock.Amount, 5);
        Assert.True(clock.Advance(0.5f, true, 0f, false));
        Assert.Equal(0f, clock.Amount);
        Assert.False(clock.Advance(0.25f, true, 0f, false));
    }

    // A clock whose curve ends on its first step, with the blink at full weight and stopping.
    private static WinkClock InTail()
    {
        // A quarter-second curve with no lead-in or hold, ended by a single 0.25 s step.
        var clock = new WinkClock(WinkStyle.Normal, 0.25f, 0f, 0f, false);
        Assert.True(clock.Advance(0.25f, true, 100f, true));
        return clock;
    }

    [Fact]
    public void ClockTailLivesWhileTheBlinkFallsForAtMostTwoSeconds()
    {
        // The tail lives only while the blink keeps falling and stopping: a fall to 90 continues,
        // while no fall, a blink that isn't stopping, or a weight of 0.5 ends it.
        Assert.True(InTail().Advance(0.25f, true, 90f, true));
        Assert.False(InTail().Advance(0.25f, true, 100f, true));
        Assert.False(InTail().Advance(0.25f, true, 90f, false));
        Assert.False(InTail().Advance(0.25f, true, 0.5f, true));
        var capped = InTail();
        // Six falling steps carry the tail to 2 s, where it ends even though the weight is still
        // falling.
        for (float weight = 99f, seconds = 0.5f; seconds < 2f; weight--, seconds += 0.25f)
            Assert.True(capped.Advance(0.25f, true, weight, true));
        Assert.False(capped.Advance(0.25f, true, 50f, true));
    }

    [Fact]
    public void BlinkShareIsSubtractedUnlessAWeightIsNegligible()
    {
        var blink = new LidPose { UpperClosed = 100f };
        var pose = new LidPose { UpperClosed = 60f };
        // A blink at weight 50 of 150 is a third: (60 − 100 / 3) / (2 / 3) = 40.
        WinkBlend.SubtractBlink(ref pose, in blink, 50f, 150f);
        Assert.Equal(40f, pose.UpperClosed, 3);
        var untouched = new LidPose { UpperClosed = 60f };
        // Blink weight 0.5 (negligible), then others at only 0.5 of 50.5: both leave the pose at
        // 60.
        WinkBlend.SubtractBlink(ref untouched, in blink, 0.5f, 150f);
        WinkBlend.SubtractBlink(ref untouched, in blink, 50f, 50.5f);
        Assert.Equal(60f, untouched.UpperClosed);
    }
}

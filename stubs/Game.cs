// Stand-in for the game's own classes that src/ reads and patches: plain fields, and the vanilla
// behaviour only where the plug-in's jobs run through it.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Photon.Pun;
using UnityEngine;

public class EyeSettings
{
    public float upperLidAngle, upperLidClosedPercent, upperLidClosedPercentJitterAmount, upperLidClosedPercentJitterSpeed;
    public float lowerLidAngle, lowerLidClosedPercent, lowerLidClosedPercentJitterAmount, lowerLidClosedPercentJitterSpeed;
    public float pupilSize, pupilSizeJitterAmount, pupilSizeJitterSpeed, pupilPositionJitter, pupilPositionJitterAmount;
    public float pupilOffsetRotationX, pupilOffsetRotationY;
}

public class ExpressionSettings
{
    public float weight, timer;
    // isExpressing: the player holds this face's key.
    public bool isExpressing, stopExpressing;
    public EyeSettings leftEye, rightEye;
}

public class SpringFloat
{
    public float speed;
}

public class PlayerAvatarVisuals : MonoBehaviour
{
    public bool isMenuAvatar;
    public float headTilt;
    public void HeadTiltOverride(float tilt) => headTilt = tilt;
}

public class PlayerExpression : MonoBehaviour
{
    private const float VanillaLidSpeed = 20f;
    private const float StopFadePerSecond = 400f;

    public List<ExpressionSettings> expressions = new();
    public bool isLocal, onlyVisualRepresentation;
    public PlayerAvatarVisuals playerVisuals;
    public PlayerAvatar playerAvatar;
    public SpringFloat leftUpperLidClosedAngle, leftLowerLidClosedAngle, rightUpperLidClosedAngle, rightLowerLidClosedAngle;

    private void Start()
    {
        leftUpperLidClosedAngle = new SpringFloat { speed = VanillaLidSpeed };
        leftLowerLidClosedAngle = new SpringFloat { speed = VanillaLidSpeed };
        rightUpperLidClosedAngle = new SpringFloat { speed = VanillaLidSpeed };
        rightLowerLidClosedAngle = new SpringFloat { speed = VanillaLidSpeed };
    }

    // Timers run down, and a stopping face fades out.
    private void Update()
    {
        foreach (var e in expressions)
        {
            e.timer = Math.Max(0f, e.timer - Time.deltaTime);
            if (!e.stopExpressing) continue;
            e.weight = Math.Max(0f, e.weight - StopFadePerSecond * Time.deltaTime);
            if (e.weight <= 0f) e.stopExpressing = false;
        }
    }

    // The weight-averaged eye of all slots (lids and pupil; the jitter fields stay 0).
    // Not inlined, so the host's direct calls reach the patched method.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public EyeSettings BlendEyeSettings(bool isLeft)
    {
        var blend = new EyeSettings();
        float total = 0f;
        foreach (var e in expressions) total += e.weight;
        if (total <= 0f) return blend;
        foreach (var e in expressions)
        {
            var eye = isLeft ? e.leftEye : e.rightEye;
            float share = e.weight / total;
            blend.upperLidClosedPercent += eye.upperLidClosedPercent * share;
            blend.lowerLidClosedPercent += eye.lowerLidClosedPercent * share;
            blend.upperLidAngle += eye.upperLidAngle * share;
            blend.lowerLidAngle += eye.lowerLidAngle * share;
            blend.pupilSize += eye.pupilSize * share;
        }
        return blend;
    }
}

public class PlayerAvatar : MonoBehaviour
{
    // The local player's avatar.
    public static PlayerAvatar instance;
    public PlayerExpression playerExpression;
    public PhotonView photonView;

    // Starts that face at that weight, without the hold flag.
    public void PlayerExpressionSet(int index, float percent)
    {
        var e = playerExpression.expressions[index];
        e.weight = percent;
        e.stopExpressing = false;
    }

    public void PlayerExpressionStop(int index) => playerExpression.expressions[index].stopExpressing = true;
}

// The expressions preview at the bottom of the screen, with its own face.
public class PlayerExpressionsUI : MonoBehaviour
{
    private const float RiseSeconds = 0.25f, ShownSeconds = 3f;

    public static PlayerExpressionsUI instance;
    public PlayerExpression playerExpression;
    public RectTransform rectShrink;
    private float _sinceReset = ShownSeconds;

    // Starts shrunk away.
    private void Awake()
    {
        instance = this;
        rectShrink = gameObject.AddComponent<RectTransform>();
        rectShrink.localScale = new Vector3(0f, 0f, 1f);
    }

    public void ShrinkReset() => _sinceReset = 0f;

    // Rises to full scale over RiseSeconds after a reset; left alone for ShownSeconds, shrinks away.
    private void Update()
    {
        _sinceReset += Time.deltaTime;
        float step = Time.deltaTime / RiseSeconds, x = rectShrink.localScale.x;
        x = _sinceReset < ShownSeconds ? Math.Min(1f, x + step) : Math.Max(0f, x - step);
        rectShrink.localScale = new Vector3(x, x, 1f);
    }
}

public class MenuPage : MonoBehaviour { }

public class MenuManager : MonoBehaviour
{
    public static MenuManager instance;
    // Null while no menu page is open.
    public MenuPage currentMenuPage;
    private void Awake() => instance = this;
}

public static class SemiFunc
{
    // Set by the host while a text box has focus.
    public static bool textInputActive;

    public static bool NoTextInputsActive() => !textInputActive;
    public static int PhotonViewIDPlayerAvatarLocal() => PlayerAvatar.instance.photonView.ViewID;

    public static PlayerAvatar PlayerAvatarGetFromPhotonID(int photonID)
    {
        var view = PhotonView.Find(photonID);
        return view == null ? null : view.GetComponent<PlayerAvatar>();
    }
}

public class PunManager : MonoBehaviour
{
    public static PunManager instance;
    public PhotonView photonView;

    private void Awake()
    {
        instance = this;
        photonView = GetComponent<PhotonView>();
    }
}

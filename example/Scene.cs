// The host's part, in one place for the start and the tests: loads the plug-in as the mod loader
// does, builds the game's scene (a room of two, their avatars, the preview, the menu) and plays frames.
using System;
using System.Collections.Generic;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

namespace Wink.Example;

public class Scene
{
    public const float FrameSeconds = 1f / 60f;
    public const int ClosedEyesSlot = 4;
    private const int SlotCount = 6;

    public readonly Player Me = new(1), Other = new(2);
    public readonly PlayerAvatar Local, Remote;
    public readonly PlayerExpressionsUI Preview;
    public readonly MenuManager Menu;
    // Updated each frame, in this order.
    private readonly List<GameObject> _objects = new();

    // As the mod loader: the plug-in's own object, whose Awake runs as the plug-in is added.
    public static WinkPlugin LoadPlugin() => new GameObject("BepInEx_Manager").AddComponent<WinkPlugin>();

    public Scene()
    {
        PhotonNetwork.Outbox.Clear();
        PhotonNetwork.CurrentRoom = new Room { PlayerCount = 2 };
        SemiFunc.textInputActive = false;

        var pun = Add("PunManager");
        pun.AddComponent<PhotonView>().ViewID = 1000;
        pun.AddComponent<PunManager>();
        Menu = Add("MenuManager").AddComponent<MenuManager>();

        Local = PlayerAvatar.instance = Avatar(1, Me, isLocal: true);
        Remote = Avatar(2, Other, isLocal: false);

        var ui = Add("PlayerExpressionsUI");
        Preview = ui.AddComponent<PlayerExpressionsUI>();
        Preview.playerExpression = Face(ui, Local, isLocal: true);

        foreach (var go in _objects) go.SendMessage("Start");
    }

    // One frame: the time moves on, the key (if any) is down for this frame only, everything updates.
    public void Frame(KeyCode press = KeyCode.None)
    {
        Time.deltaTime = FrameSeconds;
        Time.time += FrameSeconds;
        Input.keyPressedThisFrame = press;
        foreach (var go in _objects) go.SendMessage("Update");
        Input.keyPressedThisFrame = KeyCode.None;
    }

    public void Play(float seconds)
    {
        for (int i = (int)MathF.Round(seconds / FrameSeconds); i > 0; i--) Frame();
    }

    // How closed the face's upper lid is, as the game's blend (and so the patch) gives it.
    public static float Upper(PlayerExpression face, bool left) => face.BlendEyeSettings(left).upperLidClosedPercent;

    private GameObject Add(string name)
    {
        var go = new GameObject(name);
        _objects.Add(go);
        return go;
    }

    private PlayerAvatar Avatar(int viewId, Player owner, bool isLocal)
    {
        var go = Add("Player " + viewId);
        var view = go.AddComponent<PhotonView>();
        view.ViewID = viewId;
        view.Owner = owner;
        var avatar = go.AddComponent<PlayerAvatar>();
        avatar.photonView = view;
        avatar.playerExpression = Face(go, avatar, isLocal);
        return avatar;
    }

    // Six slots: 0 the open-eyed face at full weight, 4 the closed-eyes face (its right eye the
    // most closed), the others half-lidded faces at no weight.
    private static PlayerExpression Face(GameObject go, PlayerAvatar avatar, bool isLocal)
    {
        var face = go.AddComponent<PlayerExpression>();
        face.playerAvatar = avatar;
        face.isLocal = isLocal;
        face.playerVisuals = go.AddComponent<PlayerAvatarVisuals>();
        for (int i = 0; i < SlotCount; i++)
        {
            face.expressions.Add(i == ClosedEyesSlot
                ? new ExpressionSettings { leftEye = Eye(90f, 80f, -20f, 0.6f), rightEye = Eye(100f, 85f, -25f, 0.5f) }
                : new ExpressionSettings { leftEye = Eye(9f * i, 5f * i, 3f * i, 1f + 0.1f * i), rightEye = Eye(9f * i, 5f * i, 3f * i, 1f + 0.1f * i) });
        }
        face.expressions[0].weight = 100f;
        return face;
    }

    private static EyeSettings Eye(float upper, float lower, float angle, float pupil) => new()
    {
        upperLidClosedPercent = upper, lowerLidClosedPercent = lower,
        upperLidAngle = angle, lowerLidAngle = -angle, pupilSize = pupil,
    };
}

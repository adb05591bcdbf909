// The start: plays the host's part around the plug-in (see Scene.cs) and prints what the players
// would see. Usage: dotnet run --project example [KEY], KEY the key pressed (default Alpha4).
using System;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using Wink.Example;

var key = args.Length > 0 ? Enum.Parse<KeyCode>(args[0], true) : KeyCode.Alpha4;

Scene.LoadPlugin();
var scene = new Scene();
var local = scene.Local.playerExpression;
var preview = scene.Preview.playerExpression;
var blink = local.expressions[Scene.ClosedEyesSlot];

Console.WriteLine($"Pressing {key} at 0.10 s. Upper lids are % closed.");
Console.WriteLine("  time | local  L     R | preview  L     R  scale | tilt | blink weight stopping");
for (int frame = 1; frame <= 180; frame++)
{
    scene.Frame(frame == 6 ? key : KeyCode.None);
    if (frame % 3 != 0) continue;
    Console.WriteLine($"{Time.time,6:F2} | {Scene.Upper(local, true),11:F1} {Scene.Upper(local, false),5:F1}"
        + $" | {Scene.Upper(preview, true),9:F1} {Scene.Upper(preview, false),5:F1} {scene.Preview.rectShrink.localScale.x,6:F2}"
        + $" | {local.playerVisuals.headTilt,4:F1} | {blink.weight,12:F0} {blink.stopExpressing}");
}

foreach (var rpc in PhotonNetwork.Outbox)
    Console.WriteLine($"Sent RPC {rpc.Method} to {rpc.Target}: ({string.Join(", ", rpc.Args)})");

// As the network: a wink for view 2 (style 1, seductive) from its owner, then one from a third player.
var remote = scene.Remote.playerExpression;
foreach (var sender in new[] { scene.Other, new Player(3) })
{
    PunManager.instance.photonView.Receive(sender, "WinkRPC", scene.Remote.photonView.ViewID, 1);
    float left = 0f, right = 0f;
    for (int i = 0; i < 60; i++)
    {
        scene.Frame();
        left = Math.Max(left, Scene.Upper(remote, true));
        right = Math.Max(right, Scene.Upper(remote, false));
    }
    Console.WriteLine($"WinkRPC for view 2 from player {sender.ActorNumber}: remote upper lids at most L {left:F1} R {right:F1}");
}

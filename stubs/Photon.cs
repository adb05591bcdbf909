// Stand-in for Photon PUN networking. Nothing is sent anywhere: RPC puts each call into an outbox
// that the host reads, and the host hands in incoming RPCs as the network does on a receiving client.
using System;
using System.Collections.Generic;
using System.Reflection;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Realtime
{
    public class Player(int actorNumber)
    {
        public int ActorNumber { get; } = actorNumber;
    }

    public class Room
    {
        public int PlayerCount;
    }
}

namespace Photon.Pun
{
    public enum RpcTarget { Others }

    [AttributeUsage(AttributeTargets.Method)]
    public class PunRPC : Attribute { }

    public struct PhotonMessageInfo(Player sender)
    {
        public Player Sender { get; } = sender;
    }

    public record RpcCall(int ViewID, string Method, RpcTarget Target, object[] Args);

    public static class PhotonNetwork
    {
        // Set by the host; null while not in a room.
        public static Room CurrentRoom;
        public static bool InRoom => CurrentRoom != null;

        // Every RPC this client has sent, for the host to read.
        public static readonly List<RpcCall> Outbox = new();
    }

    public class PhotonView : MonoBehaviour
    {
        private static readonly Dictionary<int, PhotonView> _views = new();
        private int _viewId;
        public Player Owner;

        public int ViewID
        {
            get => _viewId;
            set { _viewId = value; _views[value] = this; }
        }

        public static PhotonView Find(int viewID) => _views.GetValueOrDefault(viewID);

        public void RPC(string methodName, RpcTarget target, params object[] parameters)
            => PhotonNetwork.Outbox.Add(new RpcCall(ViewID, methodName, target, parameters));

        // An RPC arriving from sender: calls the [PunRPC] method of that name on this view's
        // components, with a PhotonMessageInfo after the arguments where the method takes one.
        public void Receive(Player sender, string methodName, params object[] parameters)
        {
            foreach (var c in gameObject.components.ToArray())
            foreach (var m in c.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (m.Name != methodName || !m.IsDefined(typeof(PunRPC))) continue;
                m.Invoke(c, m.GetParameters().Length > parameters.Length
                    ? [.. parameters, new PhotonMessageInfo(sender)] : parameters);
            }
        }
    }
}

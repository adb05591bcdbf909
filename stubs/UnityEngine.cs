// Stand-in for the Unity engine: the members that src/ calls, plus the hooks the host drives in
// place of the engine's player loop (Time, Input, SendMessage). Nothing is rendered.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine;

public enum HideFlags { None, HideAndDontSave }

// The number-row keys.
public enum KeyCode { None, Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9 }

public struct Vector3
{
    public float x, y, z;
    public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
}

public class Object
{
    public HideFlags hideFlags;

    // The engine's "is it alive" test; nothing is destroyed here, so it is the null test.
    public static implicit operator bool(Object obj) => obj is not null;
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
}

public class MonoBehaviour : Component { }

public class Transform : Component
{
    public Transform parent;
    public Vector3 localScale = new(1f, 1f, 1f);
}

public class RectTransform : Transform { }

public class GameObject : Object
{
    internal readonly List<Component> components = new();
    public readonly string name;
    public Transform transform { get; }

    public GameObject(string name)
    {
        this.name = name;
        transform = AddComponent<Transform>();
    }

    public T AddComponent<T>() where T : Component, new()
    {
        var component = new T { gameObject = this };
        components.Add(component);
        // The engine runs Awake as the component is added.
        Call(component, "Awake");
        return component;
    }

    public T GetComponent<T>() where T : Component
    {
        foreach (var c in components)
            if (c is T t) return t;
        return null;
    }

    // The engine's message call: the named parameterless method, public or not, on every component.
    public void SendMessage(string methodName)
    {
        foreach (var c in components.ToArray()) Call(c, methodName);
    }

    private static void Call(Component c, string methodName) => c.GetType()
        .GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)
        ?.Invoke(c, null);
}

public static class Time
{
    // Set by the host at the start of each frame.
    public static float time, deltaTime;
}

public static class Input
{
    // Set by the host for the one frame on which it presses a key.
    public static KeyCode keyPressedThisFrame;
    public static bool GetKeyDown(KeyCode key) => key != KeyCode.None && key == keyPressedThisFrame;
}

public static class Mathf
{
    public const float PI = MathF.PI;
    public static float Max(float a, float b) => MathF.Max(a, b);
    public static float Sin(float f) => MathF.Sin(f);
    public static float Lerp(float a, float b, float t) => a + (b - a) * Math.Clamp(t, 0f, 1f);
}

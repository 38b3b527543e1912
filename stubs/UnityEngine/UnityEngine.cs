// Stand-in for the Unity engine (UnityEngine.dll): only the members that FollowUpMod calls, so the
// plug-in can be loaded and driven outside the game. The host (example/, tests/) plays Unity's
// player loop by calling SendMessage("Start"/"Update"/"OnDestroy") and setting Time.
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine;

public class Object
{
    public string name { get; set; }

    /// <summary>There are no scenes here, so there is nothing to keep the object across.</summary>
    public static void DontDestroyOnLoad(Object target) { }
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
}

public class MonoBehaviour : Component { }

public sealed class GameObject : Object
{
    private readonly List<Component> _components = new List<Component>();

    public GameObject(string name) { this.name = name; }

    public bool activeInHierarchy { get; set; } = true;

    /// <summary>Creates the component, attaches it and calls its Awake, as Unity does.</summary>
    public T AddComponent<T>() where T : Component, new()
    {
        var component = new T { name = name, gameObject = this };
        _components.Add(component);
        Call(component, "Awake");
        return component;
    }

    /// <summary>Calls the method of that name, private or not, on each component.</summary>
    public void SendMessage(string methodName)
    {
        foreach (var component in _components.ToArray()) Call(component, methodName);
    }

    private static void Call(Component component, string methodName)
    {
        for (var type = component.GetType(); type != null; type = type.BaseType)
        {
            var method = type.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public |
                BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, System.Type.EmptyTypes, null);
            if (method == null) continue;
            method.Invoke(component, null);
            return;
        }
    }
}

public static class Time
{
    /// <summary>Seconds since the last frame; set by whoever runs the frames.</summary>
    public static float unscaledDeltaTime { get; set; }
}

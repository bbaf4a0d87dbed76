// Stand-in for the Unity engine (UnityEngine): the attributes the scripts put on fields and classes.
using System;

namespace UnityEngine
{
    /// <summary>
    /// A private field that Instantiate copies like a public one.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
    }
}

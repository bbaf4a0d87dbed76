// Stand-in for the Unity engine (UnityEngine): MonoBehaviour, the base of scripts, with coroutines and
// Invoke; the yield instructions coroutines wait on.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Base class of scripts; the loop finds its Awake, Start, Update... by name.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        #region Coroutines

        /// <summary>
        /// Starts a coroutine: it runs at once up to its first yield, then on as the loop resumes it.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!m_GameObject.activeInHierarchy || m_Destroyed)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine(this, routine);
            EngineHost.coroutines.Add(co);
            EngineHost.Advance(co);
            return co;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && routine.m_Owner == this)
                EngineHost.Stop(routine);
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine co in EngineHost.coroutines.ToArray())
                if (co.m_Owner == this && co.m_Root == routine)
                    EngineHost.Stop(co);
        }

        public void StopAllCoroutines()
        {
            EngineHost.StopCoroutines(this);
        }

        #endregion

        #region Invoke

        /// <summary>
        /// Calls the named method after time seconds.
        /// </summary>
        public void Invoke(string methodName, float time)
        {
            EngineHost.invokes.Add(new EngineHost.InvokeEntry(this, methodName, EngineHost.s_Time + time, 0f));
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            EngineHost.invokes.Add(new EngineHost.InvokeEntry(this, methodName, EngineHost.s_Time + time, repeatRate));
        }

        public void CancelInvoke()
        {
            EngineHost.invokes.RemoveAll(e => e.owner == this);
        }

        public void CancelInvoke(string methodName)
        {
            EngineHost.invokes.RemoveAll(e => e.owner == this && e.method == methodName);
        }

        public bool IsInvoking(string methodName)
        {
            return EngineHost.invokes.Exists(e => e.owner == this && e.method == methodName);
        }

        #endregion
    }

    /// <summary>
    /// Base class of the values a coroutine yields to wait.
    /// </summary>
    public class YieldInstruction
    {
    }

    /// <summary>
    /// A running coroutine; yielding it waits until it ends.
    /// </summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_Owner;
        internal readonly IEnumerator m_Root;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal readonly List<Coroutine> m_Waiters = new List<Coroutine>();
        internal bool m_Done;
        internal EngineHost.Wait m_Wait;
        internal int m_ResumeFrame;
        internal double m_ResumeTime;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_Owner = owner;
            m_Root = routine;
            m_Stack.Push(routine);
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;

        public WaitForSeconds(float seconds)
        {
            m_Seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }
}

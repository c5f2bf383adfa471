// Stand-in for Unity: coroutines and yield instructions with Unity's timing. A routine runs at once up
// to its first wait; a nested routine or coroutine that ends without waiting lets its caller go on in
// the same step; `yield return null` resumes after the next frame's Update.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current { get { return null; } }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public virtual void Reset()
        {
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        public virtual bool isDone { get; internal set; }

        internal void Complete()
        {
            isDone = true;
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Stage { Start, Update, EndOfFrame, FixedUpdate }

        readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        object waitingFor;
        float resumeAt;
        bool stepping;
        internal bool Done { get; private set; }

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        internal void Stop()
        {
            Done = true;
            stack.Clear();
            owner.coroutines.Remove(this);
        }

        bool Ready(Stage stage)
        {
            switch (waitingFor)
            {
                case null:
                    return stage == Stage.Update;
                case WaitForSeconds _:
                    return stage == Stage.Update && Time.time >= resumeAt;
                case WaitForEndOfFrame _:
                    return stage == Stage.EndOfFrame;
                case WaitForFixedUpdate _:
                    return stage == Stage.FixedUpdate;
                case Coroutine co:
                    return co.Done;
                case AsyncOperation op:
                    return op.isDone;
                default:
                    return stage == Stage.Update;
            }
        }

        /// <summary>Runs the routine on until its next wait, if what it waits for is over.</summary>
        internal void Step(Stage stage)
        {
            if (Done || stepping) return;
            if (stage != Stage.Start && !Ready(stage)) return;
            stepping = true;
            try
            {
                Run();
            }
            finally
            {
                stepping = false;
            }
        }

        void Run()
        {
            waitingFor = null;
            while (!Done && stack.Count > 0)
            {
                var top = stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Stop();
                    return;
                }
                if (Done) return;
                if (!more)
                {
                    stack.Pop();
                    continue;
                }
                var current = top.Current;
                if (current is IEnumerator nested)
                {
                    stack.Push(nested);
                    continue;
                }
                if (current is Coroutine co && co.Done) continue;
                if (current is AsyncOperation op && op.isDone) continue;
                waitingFor = current;
                if (current is WaitForSeconds wait) resumeAt = Time.time + wait.seconds;
                return;
            }
            if (!Done)
            {
                Done = true;
                owner.coroutines.Remove(this);
            }
        }
    }
}

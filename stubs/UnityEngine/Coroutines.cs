// Stand-in for Unity's coroutines and yield instructions (yield null, WaitForSeconds, WaitUntil, WaitWhile,
// WaitForEndOfFrame, nested IEnumerator/Coroutine, WWW) and for Time, which runs in fixed frame steps.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float mSeconds;
        public WaitForSeconds(float pSeconds) { mSeconds = pSeconds; }
    }

    /// <summary>
    /// WaitForEndOfFrame falls to the default case in Coroutine.Ready, so the routine resumes in
    /// the next frame's Coroutine.Tick. Unity instead resumes it at the end of the same frame.
    /// </summary>
    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> mPredicate;
        public WaitUntil(Func<bool> pPredicate) { mPredicate = pPredicate; }
        public override bool keepWaiting { get { return !mPredicate(); } }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> mPredicate;
        public WaitWhile(Func<bool> pPredicate) { mPredicate = pPredicate; }
        public override bool keepWaiting { get { return mPredicate(); } }
    }

    public sealed class Coroutine : YieldInstruction
    {
        static readonly List<Coroutine> sRunning = new List<Coroutine>();
        readonly MonoBehaviour mOwner;
        readonly IEnumerator mRoutine;
        internal bool mDone;
        object mWait;
        float mResumeTime;
        int mLastFrame;

        Coroutine(MonoBehaviour pOwner, IEnumerator pRoutine) { mOwner = pOwner; mRoutine = pRoutine; }

        internal static Coroutine Start(MonoBehaviour pOwner, IEnumerator pRoutine)
        {
            Coroutine lCo = new Coroutine(pOwner, pRoutine);
            if (pOwner == null || !pOwner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object is inactive!");
                lCo.mDone = true;
                return lCo;
            }
            sRunning.Add(lCo);
            lCo.Advance();
            return lCo;
        }

        void Advance()
        {
            mLastFrame = Time.frameCount;
            try
            {
                if (!mRoutine.MoveNext()) { mDone = true; return; }
            }
            catch (Exception e)
            {
                mDone = true;
                Engine.ReportException(e);
                return;
            }
            mWait = mRoutine.Current;
            if (mWait is WaitForSeconds lWfs) { mResumeTime = Time.time + lWfs.mSeconds; }
            else if (mWait is IEnumerator lNested && !(mWait is CustomYieldInstruction)) { mWait = Start(mOwner, lNested); }
        }

        bool Ready()
        {
            if (mLastFrame == Time.frameCount) { return false; }
            switch (mWait)
            {
                case WaitForSeconds _: return Time.time >= mResumeTime - 1e-5f;
                case CustomYieldInstruction c: return !c.keepWaiting;
                case Coroutine c: return c.mDone;
                case WWW w: return w.isDone;
                default: return true;
            }
        }

        internal static void Tick()
        {
            foreach (Coroutine c in sRunning.ToArray())
            {
                if (c.mDone) { continue; }
                if (c.mOwner == null || !c.mOwner.gameObject.activeInHierarchy) { c.mDone = true; continue; }
                if (c.Ready()) { c.Advance(); }
            }
            sRunning.RemoveAll(c => c.mDone);
        }

        internal static void StopAll(MonoBehaviour pOwner)
        {
            foreach (Coroutine c in sRunning) { if (ReferenceEquals(c.mOwner, pOwner)) { c.mDone = true; } }
        }

        internal static void ResetAll() { sRunning.Clear(); }
    }

    public static class Time
    {
        static float sTime, sUnscaledTime, sTimeScale = 1f;
        /// <summary>The fixed length of one frame of the stand-in player loop (seconds of game time).</summary>
        public static float captureDeltaTime = 0.02f;
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get { return sTime; } }
        public static float unscaledTime { get { return sUnscaledTime; } }
        /// <summary>
        /// This value is game time stepped by captureDeltaTime on each Engine.Step, unlike Unity,
        /// where it is wall-clock time since startup.
        /// </summary>
        public static float realtimeSinceStartup { get { return sUnscaledTime; } }
        /// <summary>
        /// This is never reset when a scene loads and always equals Time.time, unlike Unity, which
        /// resets it on each level load.
        /// </summary>
        public static float timeSinceLevelLoad { get { return sTime; } }
        /// <summary>
        /// The setter ignores its value, unlike Unity, where setting fixedDeltaTime changes the
        /// physics step.
        /// </summary>
        public static float fixedDeltaTime { get { return captureDeltaTime; } set { } }
        public static int frameCount { get; private set; }
        public static float timeScale { get { return sTimeScale; } set { sTimeScale = Mathf.Max(0f, value); } }

        internal static void Advance()
        {
            frameCount++;
            unscaledDeltaTime = captureDeltaTime;
            deltaTime = captureDeltaTime * sTimeScale;
            sTime += deltaTime;
            sUnscaledTime += unscaledDeltaTime;
        }

        internal static void ResetAll()
        {
            sTime = sUnscaledTime = 0f;
            sTimeScale = 1f;
            frameCount = 0;
            deltaTime = unscaledDeltaTime = 0f;
        }
    }
}

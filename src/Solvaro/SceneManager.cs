/*
 * Tracks the most recently awakened scene manager in a ReactiveProperty and exposes observables
 * for it. Instance yields the first non-null manager. NextScene waits for one other than the
 * manager that was active when the property was read. AfterFirstFrame completes once Start has
 * waited out any DelayFirstFrame request plus one more frame, and the extension method chains
 * these to emit a manager only after its first frame.
 */
using UnityEngine;
using System.Collections;
using UniRx;
namespace Solvaro
{
    public class SceneManager : MonoBehaviour
    {
        static ReactiveProperty<SceneManager> msActive = new ReactiveProperty<SceneManager>();

        /// <summary>Accesses the active scene manager.</summary>
        /// <value>Can be <c>null</c>.</value>
        public static SceneManager Active  { get { return msActive.Value ; } } 

        /// <summary>
        /// Accesses the first scene smanager.
        /// </summary>
        /// <value>Null until set.</value>
        public static IObservable<SceneManager> Instance
        {
            get
            {
                // ReactiveProperty replays its current value to each subscriber, so this emits at
                // once when a manager is already active.
                return Observable.First<SceneManager>(Observable.Where<SceneManager>(msActive, z => z != null));
            }
        }

        /// <summary>
        /// Waits for the next scene manager.
        /// </summary>
        /// <value>The next scene.</value>
        public static IObservable<SceneManager> NextScene
        {
            get
            {
                // The current manager is captured when the property is read, not when it is
                // subscribed to.
                var curScene = msActive.Value;
                return Observable.First<SceneManager>(
                    Observable.Where<SceneManager>(msActive, instance => instance != null && instance != curScene)
                );
            }
        }

        private bool mDelayFirstFrame;
        private bool mFirstFrame = true;
        private AsyncSubject<SceneManager> mAfterFirstFrame = new AsyncSubject<SceneManager>();

        public IObservable<SceneManager> AfterFirstFrame { get { return mAfterFirstFrame; } }

        void Awake()
        {
            msActive.Value = this;
        }
        
        IEnumerator Start()
        {
            // DelayFirstFrame(true) only holds this loop if called before Start reaches it;
            // calling DelayFirstFrame(false) releases it.
            while (mDelayFirstFrame)
            {
                yield return null;
            }
            yield return null;
            
            mAfterFirstFrame.OnNext(this);
            mAfterFirstFrame.OnCompleted();
        }

        void OnDestroy()
        {
            // A manager that awoke later has already replaced the value and stays active.
            if (msActive.Value == this)
            {
                msActive.Value = null;
            }
        }

        public void DelayFirstFrame(bool delay)
        {
            mDelayFirstFrame = delay;
        }
    }

    public static class SceneManagerExtensions
    {
        public static IObservable<SceneManager> AfterFirstFrame(this IObservable<SceneManager> sceneManager)
        {
            var afterFirstFrame = Observable.First<SceneManager>(
                Observable.SelectMany<SceneManager,SceneManager> (sceneManager, s => s.AfterFirstFrame)
            );
            return afterFirstFrame;
        }
    }

}

/*
 * Holds the playback flags for one animated game object and forwards frame time to it. Setup binds
 * the target object, and update passes both delta times to it while updating is enabled and the
 * object is deeply active. Stop runs in two steps: it hands OnStopFinished to the object as a
 * callback, and only that callback clears the playing and stopping flags. Serialization writes
 * only flags that differ from their defaults, and unSerialize reads them back with the same
 * defaults.
 */
using App.Processing;
using Core;
using ni.animation.mesh;

namespace Spots
{
    public class AnimationComponent : ComponentKey
    {
        public static readonly int index = Animation2.TypeRegistry.getInfo(typeof(AnimationComponent)).getIndex();
        private bool myPlaying = true;
        private bool myUpdateEnabled = true;
        private bool myEnableAtRuntime = true;
        /// <summary>
        /// Set by Setup and cleared by Reset; IsRunning, Stop and update dereference it, so Setup
        /// must have run before any of them.
        /// </summary>
        private ni.game.based.BaseObject myObject;
        private bool myPause;
        private bool myIsStopping;
        private bool myGameplayTime;
        /// <summary>
        /// Callback given to Stop. OnStopFinished runs it after clearing the flags, and a later
        /// accepted Stop call replaces it.
        /// </summary>
        private ActionHandler myEndOfAnimation;
        private bool myStopAnimation;
        
        public void Setup(ni.game.based.BaseObject targetObject, bool updateEnabled) {
            this.myObject = targetObject;
            this.SetUpdateEnabled(updateEnabled);
        }

        public bool IsUpdateEnabled() {
            return this.myUpdateEnabled;
        }

        public void SetUpdateEnabled(bool enabled) {
            this.myUpdateEnabled = enabled;
        }

        public bool GameplayTime() {
            return this.myGameplayTime;
        }

        public void SetGameplayTime(bool gameplayTime) {
            this.myGameplayTime = gameplayTime;
        }

        public ni.game.based.BaseObject TargetObject() {
            return this.myObject;
        }

        public bool EnableAtRuntime() {
            return this.myEnableAtRuntime;
        }

        public void SetEnableAtRuntime(bool enable) {
            this.myEnableAtRuntime = enable;
        }

        public bool StopAnimation() {
            return this.myStopAnimation;
        }

        public void SetStopAnimation(bool stop) {
            this.myStopAnimation = stop;
        }

        /// <summary>
        /// True only when the component is not paused, is playing, and the target object reports
        /// itself active.
        /// </summary>
        public bool IsRunning() {
            return !this.Paused() && this.IsPlaying() && this.myObject.isActive();
        }

        public bool IsPlaying() {
            return this.myPlaying;
        }

        public bool IsStopping() {
            return this.myIsStopping;
        }

        public void Play() {
            this.SetPlaying(true);
        }

        /// <summary>
        /// A second call while a stop is pending returns at once, so its onEnd is dropped and the
        /// first callback stays.
        /// </summary>
        public void Stop(ActionHandler onEnd = null, SequenceSwitchType switchType = SequenceSwitchType.Normal) {
            if (this.myIsStopping)
                return;
            this.myEndOfAnimation = onEnd;
            // When the object's stop call returns true, no pending stop is recorded. Otherwise the
            // component marks itself stopping while still counting as playing, until
            // OnStopFinished clears both flags.
            if (this.myObject._sys_stopFinalization(new ActionHandler(this.OnStopFinished), switchType))
                return;
            this.myIsStopping = true;
            this.myPlaying = true;
        }

        private void OnStopFinished() {
            this.myIsStopping = false;
            this.myPlaying = false;
            if (this.myEndOfAnimation == null)
                return;
            this.myEndOfAnimation();
        }

        public void SetPlaying(bool playing) {
            this.myPlaying = playing;
        }

        public bool Paused() {
            return this.myPause;
        }

        public void SetPaused(bool paused) {
            this.myPause = paused;
        }

        public void CancelStopping() {
            this.myIsStopping = false;
        }

        /// <summary>
        /// Restores the flags to their declared defaults and drops the target object, so Setup must
        /// run again before IsRunning, Stop or update.
        /// </summary>
        public override void Reset() {
            this.myObject = null;
            this.SetUpdateEnabled(true);
            this.myPause = false;
            this.myPlaying = true;
            this.myIsStopping = false;
            this.myGameplayTime = false;
            this.SetEnableAtRuntime(true);
            this.SetStopAnimation(false);
        }

        public override void serialize(ni.serialization.JsonSerializer json) {
            base.serialize(json);
            if (!this.EnableAtRuntime())
                json.add("enableAtRuntime", false);
            if (this.StopAnimation())
                json.add("stopAnimation", true);
            // Playing defaults to true, so only a stopped state is written, and unSerialize reads
            // a missing value as true.
            if (this.myPlaying)
                return;
            json.add("myPlaying", false);
        }

        public override void unSerialize(ni.serialization.JsonSerializer json) {
            base.unSerialize(json);
            this.SetEnableAtRuntime(json.getBool("enableAtRuntime", true));
            this.SetStopAnimation(json.getBool("stopAnimation"));
            this.myPlaying = json.getBool("myPlaying", true);
            // A saved stopAnimation flag starts a stop right after loading. Stop uses the target
            // object, so that object must already be set.
            if (!this.StopAnimation())
                return;
            this.Stop(null, SequenceSwitchType.Normal);
        }

        public void update(float deltaTime, float deltaTimeForGameplay) {
            if (!this.IsUpdateEnabled() || !this.myObject.isActiveDeeply())
                return;
            this.myObject.updateDeltaTime(deltaTime, deltaTimeForGameplay);
        }
    }
}

/*
 * Drives a Unity Animation component and optional morph animators from a queue of database
 * entries, fading the entry at the head of the queue in and every other clip out each frame.
 * Initialize or InitializeFromAlreadyLoadedDatabase attaches the menu clips and builds one
 * AnimState per entry that has a clip. LoadGameAnimations and UnloadGameAnimations add and remove
 * the game clips' states. Play queues an entry. Update advances blends and local times in
 * UpdateAnimation, then rebuilds the morph channels from each enabled, weighted state. LateUpdate
 * samples the pose and then calls OnLateUpdate.
 */
using UnityEngine;
using System.Collections.Generic;

public class AnimationPlayer : MonoBehaviour {
    /// <summary>
    /// Converts morph frame numbers to seconds: frame 50 at 25 fps lies 2 seconds into the morph
    /// file.
    /// </summary>
    private const float MorphFPS = 25;
 
    public CharacterAnimationDatabase database;
    public MorphAnimator morphAnimator;
    /// <summary>
    /// Paired by index with an entry's additionalMorphFiles; animators past the end of that array
    /// are reset each frame but receive no contribution.
    /// </summary>
    public MorphAnimator[] additionalMorphAnimator;
    private Animation animation;

    /// <summary>
    /// Entries are matched against these states by reference, so only the exact entry objects from
    /// the attached databases are found.
    /// </summary>
    private List<AnimState> states = new List<AnimState>();

    private string currentDatabaseType;
    private AnimationDatabase.AnimationEntry lastPlayedAnimation;

    /// <summary>
    /// Per-clip bookkeeping: Blend is the unnormalised fade amount in [0,1] kept by
    /// UpdateAnimation, and Time is the local clip time, copied onto the Unity state's time.
    /// </summary>
    public class AnimState {
        bool enabled;

        public bool Loop;               // Clip is looping
        public float Length;            // Length of clip being played

        public AnimationDatabase.AnimationEntry Anim { get; set; }

        public AnimationState State { get; set; }     // The animation state being played

        public float Blend { get; set; }              // Blending weight for this clip

        public float Time { get; set; }               // Local time

        public float BlendDuration { get; set; }

        public bool Enabled {
            get { return enabled; }
            set {
                // The Unity state is touched only when the flag changes; disabling also zeroes its
                // weight so a faded-out clip stops contributing.
                if ( enabled != value ) {
                    enabled = value;
                    if ( State != null ) {
                        State.enabled = enabled;
                        if ( enabled == false ) {
                            State.weight = 0f;
                        }
                    }
                }
            }

        }
    }

    public List<AnimState> States { get { return states; } }

    public Animation AnimationComponent { get { return animation; } }

    void CreateAnimationStates(List<AnimationDatabase.AnimationEntry> animations) {
        for (int i = 0; i < animations.Count; i++) {
            var anim = animations[i];

            // Entries without a clip get no state, so Play and GetTime cannot find them.
            if (anim.clip == null) continue;

            AnimState state = new AnimState();

            state.Anim = anim;
            state.Blend = 0f;
            // The clip must already be attached under the entry's name, because the state's clip
            // is read right after this lookup.
            state.State = animation[anim.name];
            state.Time = 0f;

            if ( state.State.clip != null ) {
                state.Loop = state.State.clip.wrapMode == WrapMode.Loop;
                state.Length = state.State.clip.length;
            } else {
                state.Loop = false;
                state.Length = 0.0f;
            }

            states.Add(state);
        }
    }

    /// <summary>
    /// Removes at most one state per entry, the first one whose entry matches by reference.
    /// </summary>
    void DestroyAnimationStates(List<AnimationDatabase.AnimationEntry> animations) {
        for (int i = 0; i < animations.Count; i++) {
            var anim = animations[i];
            for (int j = 0; j < states.Count; j++) {
                if (states[j].Anim == anim) {
                    states.RemoveAt(j);
                    break;
                }
            }
        }
    }
    
    public void Initialize(string databaseType, Animation animation, bool force = false) {
        // Returns early when the same type is already loaded, unless force is set.
        if (currentDatabaseType == databaseType && !force) return;

        currentDatabaseType = databaseType;

        this.animation = animation;
        // Clearing the database first resets its stored type, so the following load always runs.
        database.Initialize();
        database.LoadAndAttachMenuAnimations(databaseType, animation, force);

        // States are rebuilt from the menu clips only, so any game-animation states are dropped
        // here.
        states.Clear();
        CreateAnimationStates(database.MenuAnimationDatabase.animations);

        // Writes the field rather than TimeScale, so the Unity states' speed is left as it is.
        timeScale = 1f;
    } 

    public void InitializeFromAlreadyLoadedDatabase(Animation animation) {
        this.animation = animation;
        database.MenuAnimationDatabase.AttachToAnimation(this.animation);
        // Appends to the existing states without clearing them.
        CreateAnimationStates(database.MenuAnimationDatabase.animations);
    }

    public void LoadGameAnimations() {
        // Loaded status is keyed on the game database reference, so repeated calls add no
        // duplicate states.
        if (!AreGameAnimationsLoaded()) {
            database.LoadGameAnimationDatabaseAndAttachToAnimation(animation);
            CreateAnimationStates(database.GameAnimationDatabase.animations);
        }
    }

    public void UnloadGameAnimations() {
        if (AreGameAnimationsLoaded()) {
            // States are removed before the database reference is cleared, because removal needs
            // the entry list.
            DestroyAnimationStates(database.GameAnimationDatabase.animations);
            database.UnloadGameAnimationDatabaseAndDetachFromAnimation(animation);
        }
    }

    public bool AreGameAnimationsLoaded() {
        return database.GameAnimationDatabase != null;

    }

    public AnimationDatabase.AnimationEntry GetAnimation(string animName) {
        return database.GetAnimation(animName);
    }

    /// <summary>
    /// Play queue: index 0 is the clip being faded in, and later entries wait until UpdateAnimation
    /// pops the head near its end.
    /// </summary>
    private List<AnimationDatabase.AnimationEntry> activeAnimations = new List<AnimationDatabase.AnimationEntry>();

    /// <summary>
    /// Without enqueue the queue is replaced; with enqueue the entry waits behind the others. The
    /// entry is queued even if no state matches it.
    /// </summary>
    public void Play(AnimationDatabase.AnimationEntry anim, bool enqueue = false, float blendDuration = 0.0f, bool instant = false) {

        //	Check if animation exists
        if (anim == null) return;

        // Clear queue
        if (!enqueue) {
            activeAnimations.Clear();
        }

        lastPlayedAnimation = anim;

        //	Get AnimationState
        if (animation == null) {
            // Fallback when no Animation has been set: uses a fixed type and the GamePlayerSkin on
            // the same object.
            Initialize("Scooter", this.GetComponent<GamePlayerSkin>().animation);
        }

        for (int i = 0; i < states.Count; i++) {
            var state = states[i];

            if (state.Anim == anim) {

                if (!instant) {
                    // A duration of 0.001 or less falls back to the entry's own blend duration;
                    // instant forces zero, which makes UpdateAnimation bring the blend to full in
                    // one frame.
                    state.BlendDuration = blendDuration <= 0.001f ? anim.blendDuration : blendDuration;
                } else {
                    state.BlendDuration = 0f;
                }

                // A non-looping clip that has fully faded out restarts from zero; a looping clip,
                // or one still partly blended, keeps its time.
                if (state.State.wrapMode != WrapMode.Loop) {
                    if (state.Blend <= 0.001f) {
                        state.Time = 0.0f;
                    }
                }

                break;
            }
        }

        activeAnimations.Add(anim);
    }

    public AnimationDatabase.AnimationEntry CurrentAnimation {
        // Head of the queue, or null when nothing is queued.
        get { return activeAnimations.Count == 0 ? null : activeAnimations[ 0 ]; }
    }

    public float GetTime(AnimationDatabase.AnimationEntry anim) {
        for (int i = 0; i < states.Count; i++) {
            if (states[i].Anim == anim) return states[i].Time;
        }

        // An unknown entry also yields zero.
        return 0.0f;
    }

    public void SetTime(AnimationDatabase.AnimationEntry anim, float time) {
        for (int i = 0; i < states.Count; i++) {
            var state = states[i];
            if (state.Anim == anim) {
                state.Time = time;
                // Both copies of the time are set so the next UpdateAnimation carries on from this
                // point.
                state.State.time = time;
                break;
            }
        }
    }

    /// <summary>
    /// Zeroes weights and blends and empties the queue, but leaves each state's Enabled flag as it
    /// was.
    /// </summary>
    public void Stop() {
        animation.Stop();

        for (int i = 0; i < states.Count; i++) {
            var state = states[i];

            state.State.weight = 0;
            state.Blend = 0.0f;
        }
        activeAnimations.Clear();
    }

    public System.Action OnLateUpdate;

    void LateUpdate() {
        if ( !DebugView.UpdateAnimations ) {
            return;
        }

        if ( AnimationComponent == null ) return;

        // Sampling applies the current weights and times to the pose even when the component
        // reports it is not playing.
        AnimationComponent.Sample();

        if ( !AnimationComponent.isPlaying ) return;

        if ( OnLateUpdate != null ) {
            OnLateUpdate();
        }

    }

    /// <summary>
    /// Clamps below min, then wraps over the range: t=5, min=2, max=4 gives (3 % 2) + 2 = 3.
    /// </summary>
    float Wrap(float t, float min, float max) {
        if ( t < min ) t = min;

        return ( t - min ) % ( max - min ) + min;
    }

    public void ForceUpdate() {
        // Runs one update step on demand; it still obeys the DebugView gate.
        Update();
    }

    void Update() {
        if ( !DebugView.UpdateAnimations ) {
            return;
        }

        // Runs first so the morph channels below follow this frame's weights and times.
        UpdateAnimation();

        if ( morphAnimator != null ) {
            // Channels are cleared and then summed from every contributing state, so old values do
            // not build up.
            ResetMorphAnimator( morphAnimator );

            if (additionalMorphAnimator.Length > 0) {
                for (int i = 0; i < additionalMorphAnimator.Length; i++) {
                    ResetMorphAnimator( additionalMorphAnimator[i] );
                }
            }

            for ( int i = 0; i < states.Count; i++ ) {
                AnimState state = states[ i ];

                if ( state.Enabled == false ) {
                    continue;
                }

                if ( state.State == null ) continue;

                // The weight used is the normalised Unity weight set in UpdateAnimation.
                if ( state.State.weight <= 0.001f ) continue;

                PlayMorphAnimator( state.Anim, state.Time, state.State.weight, state.State.wrapMode == WrapMode.Loop );
            }
        }
    }

    public void PlayMorphAnimator(AnimationDatabase.AnimationEntry anim, float time, float weight, bool wrap) {
        // Time is offset from the morph start frame. Example: frames 25 to 75 span 1 to 3 seconds;
        // at time 2.5 the value 3.5 is clamped to 3 when not looping, or wrapped to 1.5 when
        // looping.
        if ( anim.morphFile == null ) return;

        float startTime = ( anim.morphStartFrame / MorphFPS );
        float endTime = ( anim.morphEndFrame / MorphFPS );

        float morphTime = startTime + time;

        float t;
        if ( !wrap ) {
            t = Mathf.Clamp( morphTime, startTime, endTime );
        } else {
            t = Wrap( morphTime, startTime, endTime );
        }

        ModifyMorphAnimator( anim.morphFile, morphAnimator, t, weight );

        // Additional files are paired by index, up to the shorter of the two arrays.
        if (additionalMorphAnimator == null || anim.additionalMorphFiles == null) return;

        if ( additionalMorphAnimator.Length > 0 && anim.additionalMorphFiles.Length > 0) {
            for (int i = 0; i < additionalMorphAnimator.Length; i++) {
                if (i >= anim.additionalMorphFiles.Length) break;
                ModifyMorphAnimator( anim.additionalMorphFiles[i], additionalMorphAnimator[i], t, weight );
            }
        }
    }

    public void ResetMorphAnimator(MorphAnimator morph) {
        for ( int i = 0; i < morph.channels.Length; i++ ) {
            morph.channels[ i ] = 0f;
        }
    }

    void ModifyMorphAnimator(MorphDatabase.MorphFile morphAnimation, MorphAnimator morph, float time, float weight) {
        // Adds a weighted sample, so blended states sum; channels beyond either count are
        // untouched, and empty or null channel animations are skipped.
        int chanlength = Mathf.Min( morphAnimation.channelAnimations.Count, morph.channels.Length );
        for ( int i = 0; i < chanlength; i++ ) {
            if ( morphAnimation.channelAnimations[ i ] == null ) continue;
            if ( morphAnimation.channelAnimations[ i ].Times == null ) continue;
            if ( morphAnimation.channelAnimations[ i ].Times.Length == 0 ) continue;

            morph.channels[ i ] += morphAnimation.channelAnimations[ i ].GetFloat( time ) * weight;
        }
    }

    float GetBlendDuration(AnimState state, bool active) {
        // With no active state, non-active clips fade over a default 0.1 seconds.
        if ( state == null ) return 0.1f;

        // The active clip uses the duration chosen by Play; others use the entry default.
        float blendTime = active ? state.BlendDuration : state.Anim.blendDuration;

        // Non-looping clips cap the fade at the clip length: 0.5 on a 0.3-second clip gives 0.3.
        return state.State.wrapMode == WrapMode.Loop ? blendTime : Mathf.Min( blendTime, state.Anim.clip.length );
    }

    float timeScale = 1f;

    public float TimeScale {
        get { return timeScale; }
        set {
            // A new value is pushed to every state's speed; UpdateAnimation also scales local time
            // by it.
            if ( timeScale == value ) return;

            timeScale = value;

            for ( int i = 0; i < states.Count; i++ ) {
                states[ i ].State.speed = timeScale;
            }
        }
    }

    void UpdateAnimation() {
        // The frame step is capped at 0.1 seconds so a long frame cannot jump clips far ahead.
        float deltaTime = Mathf.Min( 0.1f, Time.deltaTime );

        var activeAnim = activeAnimations.Count == 0 ? null : activeAnimations[ 0 ];
        float accumW = 0f;

        AnimState activeState = null;
        for ( int i = 0; i < states.Count; i++ ) {
            AnimState state = states[ i ];

            if ( state.Anim == activeAnim ) {
                activeState = state;
                break;
            }
        }

        // How quickly we fade
        float fadeDuration = GetBlendDuration( activeState, true );
        // Fade-out rate for non-active clips; a fade of about zero makes them drop to nothing in
        // one frame.
        float weightScale = ( fadeDuration <= 0.001f ? 0 : 1f / fadeDuration );

        for ( int i = 0; i < states.Count; i++ ) {
            AnimState state = states[ i ];

            if ( activeAnim == state.Anim ) {   // Playing
                activeState = state;

                // A clip starting from zero blend is enabled and seeded with its stored time (zero
                // after a Play restart, or a SetTime value).
                if ( state.Blend <= 0.001f ) {  // Just started playing
                    state.State.time = state.Time;
                    state.State.enabled = true;
                    // Keep track of how far we are through the clip
                    state.Time = state.State.time;
                }

                // Fade amount
                float blendDuration = GetBlendDuration( state, true );
                // Example: a 0.2-second blend with a 0.05-second step adds 0.25 per frame,
                // reaching full in four frames.
                state.Blend += ( blendDuration <= 0.001f ? 1.0f : deltaTime / blendDuration );
            } else {

                // How quickly we fade to/from
                state.Blend -= ( weightScale <= 0.001f ? 1f : deltaTime * weightScale );
            }

            // Clamp weight to allowed range
            state.Blend = Mathf.Clamp01( state.Blend );

            // The sum of the clamped blends, used below to normalise the weights.
            accumW += state.Blend;

            if ( state.Blend > 0.0f ) {
                // Accumulate time scaled by the playback speed
                state.Time += deltaTime * timeScale;

                // Calculate local time for clip
                if ( state.Time > state.Length ) {
                    // Looping clips wrap their time by the clip length; other clips hold at the
                    // end.
                    if ( state.Loop ) {
                        state.Time %= state.Length;
                    } else {
                        state.Time = state.Length;
                    }
                }
            }
        }

        // When every blend is zero, weights and times are left untouched.
        if ( accumW > 0f ) {

            for ( int i = 0; i < states.Count; i++ ) {
                AnimState state = states[ i ];

                state.Enabled = state.Blend > 0;

                // Re-enables a Unity state that was disabled elsewhere while the Enabled flag
                // stayed true, since the setter only acts on a change.
                if ( state.Enabled && state.State != null && state.State.enabled != state.Enabled ) {
                    state.State.enabled = state.Enabled;
                }

                if ( state.Enabled ) {
                    // weight needs to be normalised by the total weight
                    // of the enabled states
                    state.State.weight = state.Blend / accumW;

                    state.State.time = state.Time;
                }
            }
        }

        if ( activeState != null ) {
            bool remove = false;
            if ( activeAnimations.Count > 1 ) {
                // The head is popped when its remaining time is less than the next entry's blend
                // duration, so the crossfade ends with the clip: a 2-second clip followed by a 0.3
                // blend pops at 1.7.
                if ( activeState.Time >= activeAnim.clip.length - activeAnimations[ 1 ].blendDuration ) {
                    remove = true;
                }
            } else {
                if ( activeState.Time >= activeAnim.clip.length - activeAnim.blendDuration ) {
                    remove = true;
                }
            }

            // continue to handle Ping-Pong animations while nothing else is queued
            if ( remove ) {
                // Looping clips are never popped; ping-pong clips are popped only if something is
                // queued behind them; all other modes are popped.
                if ( ( activeState.State.wrapMode == WrapMode.PingPong && activeAnimations.Count > 1 ) 
                        || ( activeState.State.wrapMode != WrapMode.Loop
                        && activeState.State.wrapMode != WrapMode.PingPong ) ) {
                    activeAnimations.RemoveAt( 0 );
                }
            }
        }
    }
}

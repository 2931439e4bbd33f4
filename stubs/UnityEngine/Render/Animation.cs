// Stand-in for Unity's Animator and its state types: it records the state played and the parameters set; nothing is animated and no state machine runs.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
    }

    public struct AnimatorStateInfo
    {
        internal bool valid;
        public int shortNameHash { get; internal set; }
        public int fullPathHash { get; internal set; }
        public float normalizedTime { get; internal set; }
        public float speed { get; internal set; }
        public float length { get; internal set; }

        public bool IsName(string name)
        {
            if (!valid) return false;
            int hash = Animator.StringToHash(name);
            return hash == shortNameHash || hash == fullPathHash;
        }
    }

    public struct AnimatorClipInfo
    {
        public AnimationClip clip { get; internal set; }
        public float weight { get; internal set; }
    }

    public class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public class Animator : Behaviour
    {
        // Stand-in only: the controller's states, as the host knows them (HasState looks here), and
        // the state Rebind returns to.
        public List<string> stateNames = new List<string>();
        public string defaultState;

        Dictionary<int, object> parameters = new Dictionary<int, object>();
        string currentState;
        float currentTime;

        public float speed { get; set; } = 1f;

        // 32-bit FNV-1a: stable across runs.
        public static int StringToHash(string name)
        {
            unchecked
            {
                uint h = 2166136261;
                foreach (char c in name ?? "") { h ^= c; h *= 16777619; }
                return (int)h;
            }
        }

        /// <summary>
        /// Replaying the current state restarts it at time 0 here, while Unity's one-argument Play
        /// leaves a state that is already playing where it is.
        /// </summary>
        public void Play(string stateName) { Play(stateName, -1, 0f); }
        public void Play(string stateName, int layer, float normalizedTime)
        {
            currentState = stateName;
            currentTime = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
        }

        // No blending: the state is entered at once.
        public void CrossFade(string stateName, float transitionDuration) { Play(stateName, -1, 0f); }

        public void Rebind()
        {
            parameters.Clear();
            currentState = defaultState;
            currentTime = 0f;
        }

        /// <summary>
        /// layerIndex is ignored, so a name in stateNames counts on every layer, while Unity checks
        /// only the given layer.
        /// </summary>
        public bool HasState(int layerIndex, int stateID)
        {
            foreach (string s in stateNames)
                if (StringToHash(s) == stateID || StringToHash("Base Layer." + s) == stateID) return true;
            return false;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            if (currentState == null) return new AnimatorStateInfo();
            // speed and length are fixed at 1 here instead of the state's real values.
            return new AnimatorStateInfo
            {
                valid = true,
                shortNameHash = StringToHash(currentState),
                fullPathHash = StringToHash("Base Layer." + currentState),
                normalizedTime = currentTime,
                speed = 1f,
                length = 1f
            };
        }

        // No transitions run, so there is never a next state.
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(); }

        // The clip playing is named after its state.
        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            if (currentState == null) return new AnimatorClipInfo[0];
            return new[] { new AnimatorClipInfo { clip = new AnimationClip { name = currentState }, weight = 1f } };
        }

        T Get<T>(int id)
        {
            object v;
            return parameters.TryGetValue(id, out v) && v is T ? (T)v : default(T);
        }

        public void SetBool(int id, bool value) { parameters[id] = value; }
        public bool GetBool(int id) { return Get<bool>(id); }
        public void SetFloat(int id, float value) { parameters[id] = value; }
        public float GetFloat(int id) { return Get<float>(id); }
    }
}

// Stand-in for Unity's scene rendering components as plain state: Camera (with a real projection for
// WorldToScreenPoint), Canvas, CanvasGroup, Animator (current state, parameters, triggers), AnimationCurve
// (Hermite evaluation as Unity does) and RectTransformUtility. Nothing is drawn.
// An Animator's default state plays for the clip length the scene gives it, then sends the clip's end events.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float depth { get; set; }
        public RenderTexture targetTexture { get; set; }
        internal int pixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
        internal int pixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }

        float? aspectValue;
        public float aspect
        {
            get { return aspectValue ?? (pixelHeight == 0 ? 1f : (float)pixelWidth / pixelHeight); }
            set { aspectValue = value; }
        }

        Matrix4x4? projection;
        public Matrix4x4 projectionMatrix
        {
            get
            {
                if (projection.HasValue) return projection.Value;
                float top = nearClipPlane * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
                return Matrix4x4.Frustum(-top * aspect, top * aspect, -top, top, nearClipPlane, farClipPlane);
            }
            set { projection = value; }
        }

        // World point to pixels (z: distance in front of the camera).
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = transform.InverseTransformPoint(position);
            float w = pixelWidth, h = pixelHeight;
            Vector3 clip = projectionMatrix.MultiplyPoint(new Vector3(v.x, v.y, -v.z));
            return new Vector3((clip.x * 0.5f + 0.5f) * w, (clip.y * 0.5f + 0.5f) * h, v.z);
        }
    }

    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;
        public Camera worldCamera { get; set; }
        public bool overrideSorting { get; set; }

        float scale = 1f;
        public float scaleFactor { get { return scale; } set { scale = value; } }

        internal Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (Transform t = transform.parent; t != null; t = t.parent)
                {
                    var c = t.GetComponent<Canvas>();
                    if (c != null) root = c;
                }
                return root;
            }
        }

        // Layout is not computed here; nothing waits on it.
        public static void ForceUpdateCanvases() { }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }

    // Keeps the state an Animator would: the playing state, parameters and pending triggers.
    public class Animator : Behaviour
    {
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        readonly HashSet<string> triggers = new HashSet<string>();

        public float speed { get; set; } = 1f;
        internal string currentStateName = "";
        internal float stateTime;
        int generation;

        // The default state's clip, as the scene's controller has it (no clips here): its length in seconds and the
        // animation events at its end, each wired by the scene to a method of its receiver. The default state plays
        // from its start when the Animator is enabled, on the player loop's clock while it is active and enabled.
        public float defaultClipLength { get; set; }
        public event Action defaultClipEnd;

        internal void PlayDefaultState()
        {
            currentStateName = ""; stateTime = 0f;
            int started = ++generation;
            if (defaultClipLength > 0) PlayerLoop.Post(() => AdvanceDefaultState(started));
        }

        // One frame of the default state, until another state plays or the Animator is enabled again.
        void AdvanceDefaultState(int started)
        {
            if (started != generation || this == null || currentStateName != "") return;
            if (isActiveAndEnabled) stateTime += Time.deltaTime * speed;
            if (stateTime >= defaultClipLength) { defaultClipEnd?.Invoke(); return; }
            PlayerLoop.Post(() => AdvanceDefaultState(started));
        }

        public void Play(string stateName) { Play(stateName, -1, 0f); }
        public void Play(string stateName, int layer) { Play(stateName, layer, 0f); }
        public void Play(string stateName, int layer, float normalizedTime)
        {
            currentStateName = stateName;
            stateTime = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
        }

        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f)
        {
            currentStateName = stateName;
            stateTime = fixedTimeOffset;
        }

        public void SetTrigger(string name) { triggers.Add(name); }
        public void SetBool(string name, bool value) { bools[name] = value; }

        // Back to the default state with all parameters cleared.
        public void Rebind()
        {
            bools.Clear(); triggers.Clear();
            currentStateName = ""; stateTime = 0f;
        }

        public void Update(float deltaTime) { stateTime += deltaTime * speed; }
    }

    [Serializable]
    public struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;

        public Keyframe(float time, float value) { this.time = time; this.value = value; inTangent = 0; outTangent = 0; }
        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent;
        }
    }

    [Serializable]
    public class AnimationCurve
    {
        List<Keyframe> keyList = new List<Keyframe>();

        public AnimationCurve() { }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        public Keyframe[] keys
        {
            get { return keyList.ToArray(); }
            set { keyList = new List<Keyframe>(value ?? new Keyframe[0]); keyList.Sort((a, b) => a.time.CompareTo(b.time)); }
        }

        public int length { get { return keyList.Count; } }
        public Keyframe this[int index] { get { return keyList[index]; } }

        // Cubic Hermite between the keys around `time`, clamped at both ends.
        public float Evaluate(float time)
        {
            if (keyList.Count == 0) return 0f;
            if (keyList.Count == 1 || time <= keyList[0].time) return keyList[0].value;
            var last = keyList[keyList.Count - 1];
            if (time >= last.time) return last.value;
            int i = 0;
            while (keyList[i + 1].time < time) i++;
            Keyframe k0 = keyList[i], k1 = keyList[i + 1];
            float dt = k1.time - k0.time;
            if (dt <= 0f) return k1.value;
            float t = (time - k0.time) / dt;
            float t2 = t * t, t3 = t2 * t;
            float m0 = k0.outTangent * dt, m1 = k1.inTangent * dt;
            if (float.IsInfinity(m0) || float.IsInfinity(m1)) return k0.value;
            return (2 * t3 - 3 * t2 + 1) * k0.value + (t3 - 2 * t2 + t) * m0 + (-2 * t3 + 3 * t2) * k1.value + (t3 - t2) * m1;
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            float s = timeEnd == timeStart ? 0f : (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0, s), new Keyframe(timeEnd, valueEnd, s, 0));
        }
    }

    public static class RectTransformUtility
    {
        // With no camera (an overlay canvas) world space is screen space.
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            if (cam == null) return new Vector2(worldPoint.x, worldPoint.y);
            Vector3 s = cam.WorldToScreenPoint(worldPoint);
            return new Vector2(s.x, s.y);
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (rect == null) return false;
            if (cam == null)
            {
                Vector3 lp = rect.InverseTransformPoint(new Vector3(screenPoint.x, screenPoint.y, rect.position.z));
                localPoint = new Vector2(lp.x, lp.y);
                return true;
            }
            // Project through the rect's plane: find the world point on it whose screen point matches, by the
            // rect's own axes (the UI lies flat in front of the camera).
            Vector3 origin = cam.WorldToScreenPoint(rect.position);
            Vector3 ax = cam.WorldToScreenPoint(rect.TransformPoint(Vector3.right)) - origin;
            Vector3 ay = cam.WorldToScreenPoint(rect.TransformPoint(Vector3.up)) - origin;
            float det = ax.x * ay.y - ax.y * ay.x;
            if (Math.Abs(det) < 1e-9f) return false;
            float dx = screenPoint.x - origin.x, dy = screenPoint.y - origin.y;
            localPoint = new Vector2((dx * ay.y - dy * ay.x) / det, (ax.x * dy - ax.y * dx) / det);
            return true;
        }

        internal static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam = null)
        {
            return ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out var lp) && rect.rect.Contains(lp);
        }
    }
}

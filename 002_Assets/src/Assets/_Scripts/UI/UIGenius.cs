/*
 * Drives a character model's animator and the shader properties of its shared material. Animation
 * methods cross-fade into named animator states, some with a random start offset so that several
 * characters on screen are out of step. Colour methods set or tween the material's _DarkTint and
 * _TintStrength floats. During play, the material is put back to default when the object is
 * disabled or destroyed.
 */
using DG.Tweening;
using UnityEngine;

namespace Meldaren.UI
{
    public class UIGenius : MonoBehaviour
    {
        public Animator Animator;

        Material geniusMaterial;

        void Awake() 
        {
            // sharedMaterial affects every renderer that uses the same material, hence the reset
            // to default on disable and destroy.
            geniusMaterial = GetComponentInChildren<SkinnedMeshRenderer>().sharedMaterial;
        }

        void OnDestroy() {
            // Outside play mode the material is left alone.
            if (!Application.isPlaying) return;
            SetDefaultColor();
        }

        void OnDisable() {
            if (!Application.isPlaying) return;
            SetDefaultColor();
        }

        public void SetDefaultColor() {
            if (geniusMaterial == null) return;

            // Kills running material tweens first, so that an AnimateDefaultColor or
            // AnimateDarkColor still in progress cannot overwrite these values.
            geniusMaterial.DOKill();
            geniusMaterial.SetFloat("_Fade", 0);
            geniusMaterial.SetFloat("_DarkTint", 0);
        }

        public void SetDarkColor() {
            if (geniusMaterial == null) return;

            geniusMaterial.DOKill();
			geniusMaterial.SetFloat("_TintStrength", 0);
            geniusMaterial.SetFloat("_DarkTint", 1);
        }

        public void AnimateSelected() {
            // The offset, between 0 and 3 seconds, starts the clip at a random point.
            PlayAnimation("Selected1", 0.3f, fixedTimeOffset : Random.Range(0f, 3f));
        }

        public void AnimateIdle() {
            PlayAnimation("Idle", 0.8f, fixedTimeOffset: Random.Range(0f, 3f));
        }

        public void AnimateCorrectAnswer() {
            PlayAnimation("CorrectAnswer", 0.5f);
        }

        public void AnimateWrongAnswer() {
            PlayAnimation("WrongAnswer", 0.5f);
        }

        public void AnimateThinking() {
            PlayAnimation("Thinking1", 0.3f);
        }

        public void AnimateWinning() {
            PlayAnimation("Winning", 0.3f);
        }

        public void AnimateLosing() {
            PlayAnimation("Losing1", 0.3f, fixedTimeOffset: Random.Range(0f, 3f));
        }

        public void AnimateHappyLoop() {
            PlayAnimation("HappyLoop", 0.3f, fixedTimeOffset: Random.Range(0f, 3f));
        }

        public void AnimationInInstructionsView() {
            PlayAnimation("Instructions", 0.3f);
        }

        /// <summary>
        /// Jumps _TintStrength to the value of _EmisionStrength and turns the dark tint on, then
        /// fades _TintStrength to 0 over half a second.
        /// </summary>
        public void AnimateDarkColor() {
            geniusMaterial.DOKill();
            geniusMaterial.SetFloat("_TintStrength", geniusMaterial.GetFloat("_EmisionStrength"));
			geniusMaterial.SetFloat("_DarkTint", 1);
            geniusMaterial.DOFloat(0, "_TintStrength", 0.5f);
        }

        /// <summary>
        /// Tweens _TintStrength up to _EmisionStrength over half a second and clears _DarkTint only
        /// when that finishes, so a DOKill before then leaves the dark tint on.
        /// </summary>
        public void AnimateDefaultColor() {
            geniusMaterial.DOKill();
            geniusMaterial.DOFloat(geniusMaterial.GetFloat("_EmisionStrength"), "_TintStrength", 0.5f)
                .OnComplete(() => geniusMaterial.SetFloat("_DarkTint", 0));
        }

        void PlayAnimation(string stateName, float fixedTransitionDuration, int layer = 0, float fixedTimeOffset = float.NegativeInfinity) {
            if (Animator == null) {
                Debug.LogWarning($"[UIGenius] Attempted to play animation {stateName} but Animator is null");
                return;
            }
            // NegativeInfinity means no offset was given, and selects the overload without one.
            if (fixedTimeOffset > float.NegativeInfinity) {
                Animator.CrossFadeInFixedTime(stateName, fixedTransitionDuration, layer, fixedTimeOffset);
            }
            else {
                Animator.CrossFadeInFixedTime(stateName, fixedTransitionDuration, layer);
            }
        }
    }
}

/*
 * Runs the ring button's exit effect in one of two ways, chosen by
 * DeviceCapabilitiesModel.IsStrongDevice. On strong devices, Init loads a particle prefab under
 * particleRect. Animate then spins particleRect, moves and scales it toward target while fading
 * the canvas group, and ends by calling ClearRing. On other devices, Init starts the category
 * button animation and a video ring, and Animate hands the whole effect and its completion to
 * categoryButtonAnimation. The sequence field is shared by Animate, KillAnimation and OnDestroy.
 */
using AddressableAssetLoading;
using DG.Tweening;
using Meldaren.Models;
using Photon.Pun;
using System;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.UI;
using Utilities;

namespace Meldaren.UI
{
    public class UIRingButtonAnimation : MonoBehaviour
    {
        public DeviceCapabilitiesModel DeviceCapabilitiesModel;

        [SerializeField]
        RectTransform button = default;
        [SerializeField]
        RectTransform target = default;
        [SerializeField]
        CanvasGroup canvasGroup = default;
        [SerializeField]
        RectTransform particleRect = default;
        [SerializeField]
        UICategoryButtonAnimation categoryButtonAnimation = default;
        [SerializeField]
        VideoObject ringVideoPlayer = default;
        [SerializeField]
        RawImage ringRawImage = default;

        Sequence sequence;

        GameObject particle;

        public void Init(string tag)
        {
            // Puts the button back to its rest pose and full alpha, so a reused object starts each
            // round the same way.
            button.anchoredPosition = Vector2.zero;
            button.localScale = Vector3.one;
            button.eulerAngles = Vector3.zero;
            canvasGroup.ignoreParentGroups = false;
            canvasGroup.alpha = 1;
            if (DeviceCapabilitiesModel.IsStrongDevice)
            {
                particleRect.eulerAngles = Vector3.zero;
                particleRect.localScale = Vector3.one;
                particleRect.localPosition = new Vector3(0, 0, -120);
                // The raw image stays black on this path; only the video path turns it white, once
                // a texture arrives.
                ringRawImage.color = Color.black;

                // The instance is parented under particleRect without keeping its world position,
                // so it follows the tweens that Animate applies to particleRect. The field is set
                // only when loading completes, so if ClearRing runs earlier it finds particle
                // null.
                Addressables.InstantiateAsync("RingParticle.prefab", particleRect, false, true).Completed += (handle) =>
                {
                    particle = handle.Result;
                };
            }
            else
            {
                categoryButtonAnimation.Init(tag);
                // If loading succeeds, the texture is shown at full white and playback starts. The
                // error callback is empty, so a failed load leaves the image unchanged.
                ringVideoPlayer.LoadAndPrepareFromAddressable("RingButton", (Texture texture) =>
                {
                    ringRawImage.texture = texture;
                    ringRawImage.color = Color.white;
                    ringVideoPlayer.Play();
                },
                (string error) =>
                {

                });
            }
        }

        public void Animate(System.Action onComplete)
        {
            // Lets the fade on this group act on its own alpha, with parent groups no longer
            // applied.
            canvasGroup.ignoreParentGroups = true;
            if (DeviceCapabilitiesModel.IsStrongDevice)
            {
                // Kills any earlier run, so two sequences never drive particleRect at the same
                // time.
                sequence?.Kill();
                sequence = DOTween.Sequence();
                // The 90-degree turn over 0.25s loops twice incrementally, so the rect reaches 180
                // degrees at 0.5s. The joined tweens below all start at that point.
                sequence.Append(particleRect.DORotate(new Vector3(0, 90, 0), 0.25f, RotateMode.Fast).SetLoops(2, LoopType.Incremental).SetEase(Ease.Linear));
                sequence.Append(canvasGroup.DOFade(0, 0.3f));
                sequence.Join(particleRect.DORotate(new Vector3(0, 360, 0), 1.2f, RotateMode.FastBeyond360).SetEase(Ease.Linear));
                sequence.Join(particleRect.DOMove(target.position, 1.2f, false));
                sequence.Join(particleRect.DOScale(40, 1.5f).SetEase(Ease.InSine));
                // Runs after the longest joined tween, the 1.5s scale, which is about 2.0s after
                // the start.
                sequence.AppendCallback(() =>
                {
                    ClearRing();
                    onComplete?.Invoke();
                });
            }
            else
            {
                categoryButtonAnimation.Animate(() =>
                {
                    onComplete?.Invoke();
                });
            }
        }

        public void ClearRing()
        {
            if (particle != null)
            {
                Addressables.ReleaseInstance(particle);
            }
            ringVideoPlayer.Release();
            ringRawImage.color = Color.black;
        }

        public void KillAnimation()
        {
            sequence?.Kill();
        }

        private void OnDestroy()
        {
            KillAnimation();
        }
    }
}

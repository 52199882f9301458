/*
 * Home button with two looks. Init gives the label the dark colour and hides the icon;
 * SetDefaultState gives the label the light colour and shows the icon. DisableAnimation hides the
 * animated frame object. The Animator is only exposed here, not driven.
 */
using TMPro;
using UnityEngine;

namespace Meldaren.UI
{
    public class UIHomeAnimatedButton : MonoBehaviour
    {
        public Animator Animator;

        public GameObject AnimatedFrame;
        
        [SerializeField]
        private GameObject icon;
        
        [SerializeField]
        private TMP_Text label;

        [SerializeField]
        private Color darkColor;
        
        [SerializeField]
        private Color lightColor;

        public void Init()
        {
            icon.SetActive(false);
            label.color = darkColor;
        }

        public void SetDefaultState()
        {
            label.color = lightColor;
            icon.SetActive(true);
        }

        public void DisableAnimation()
        {
            AnimatedFrame.SetActive(false);
        }
    }
}

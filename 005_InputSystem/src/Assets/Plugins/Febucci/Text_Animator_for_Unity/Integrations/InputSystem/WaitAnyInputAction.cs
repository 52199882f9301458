/*
 * Supplies a creatable action asset, tagged waitinput, that holds typing until any key press via a
 * fresh state per marker.
 */
using System;
using Febucci.TextAnimatorCore.Typing;
using UnityEngine;
using Input = UnityEngine.Input;

namespace Febucci.TextAnimatorForUnity.Actions
{
    [Serializable]
    [CreateAssetMenu(fileName = "Wait Any Input Action", menuName = "Text Animator for Unity/Actions/Wait Any Input")]
    [TagInfo("waitinput")]
    public sealed class WaitAnyInputAction : Core.ActionScriptableBase
    {
        /// <summary>
        /// Serialized so a tag assigned through TagID persists with the asset.
        /// </summary>
        [SerializeField]
        private string tagID;

        public override string TagID
        {
            get => tagID;
            set => tagID = value;
        }


        /// <summary>
        /// Marker and typewriter do not affect the result; each call returns a new state.
        /// </summary>
        public override IActionState CreateActionFrom(ActionMarker marker, object typewriter)
        {
            return new UnityInputWrapper(true);
        }
    }
}

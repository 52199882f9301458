/*
 * Pauses a typing action until legacy Unity input reports any key press.
 */
using Febucci.TextAnimatorCore.Typing;
using UnityEngine;

namespace Febucci.TextAnimatorForUnity.Actions
{
	internal class UnityInputWrapper : IActionState
	{
		public UnityInputWrapper(bool e)
		{ }

		/// <summary>
		/// Completes once any key or mouse button went down this frame; otherwise stays Running,
		/// ignoring deltaTime and typingInfo.
		/// </summary>
		public ActionStatus Progress(float deltaTime, ref TypingInfo typingInfo)
		{
			//Default Unity Input
			if (Input.anyKeyDown)
				return ActionStatus.Completed;

			return ActionStatus.Running;
		}

		public void Cancel()
		{ }
	}
}

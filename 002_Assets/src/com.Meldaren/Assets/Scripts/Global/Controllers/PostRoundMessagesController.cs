/*
 * Passes a string callback straight to PostRoundMessagesModel; the message can reach the caller
 * only through that callback, since nothing is returned.
 */
using Meldaren.Models;
using System;
using UnityEngine;

namespace Meldaren.Controllers
{
    public class PostRoundMessagesController : MonoBehaviour
    {
        public PostRoundMessagesModel PostRoundMessagesModel;

        public void GetPostRoundMessage(Action<string> OnGetPostRoundMessage)
        {
            PostRoundMessagesModel.GetPostRoundMessage(OnGetPostRoundMessage);
        }
    }
}

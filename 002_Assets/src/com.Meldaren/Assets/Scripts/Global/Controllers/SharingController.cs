/*
 * Passes join-code actions to SharingModel: copying a code, with OnSuccess handed on for the model
 * to call, and opening a share popup for that code.
 */
using Meldaren.Models;
using System;
using UnityEngine;

namespace Meldaren.Controllers
{
    public class SharingController : MonoBehaviour
    {
        public SharingModel SharingModel;

        public void CopyJoinCode(string code, Action OnSuccess)
        {
            SharingModel.CopyJoinCode(code, OnSuccess);
        }

        public void ShowSharePopup(string code) => SharingModel.ShowSharePopup(code);
    }
}

/*
 * Shares a join code either by copying it to the system clipboard or by handing it to the native
 * share sheet, and can read the device contacts and log what it finds. Init has no setup work and
 * reports completion at once. ShowSharePopup raises OnShareCode before opening the sheet, so
 * listeners are told about the share even when the sheet then fails to open.
 */
using UnityEngine;
using Meldaren.Data;
using System;
using VoxelBusters.CoreLibrary;
using VoxelBusters.EssentialKit;
using AccessStatus = VoxelBusters.EssentialKit.AddressBookContactsAccessStatus;

namespace Meldaren.Models
{
    public class SharingModel : MonoBehaviour, IModel
    {
        public Action OnShareCode;


        public void Init(
            Action<IModel> OnInitCompleted,
            Action<IModel, string> OnInitFailed
        )
        {
            OnInitCompleted?.Invoke(this);
        }

        /// <summary>
        /// OnSuccess runs right after the clipboard assignment; nothing checks that the copy took
        /// effect.
        /// </summary>
        public void CopyJoinCode(string code, Action OnSuccess)
        {
            GUIUtility.systemCopyBuffer = code;
            OnSuccess?.Invoke();
        }

        public void ShowSharePopup(string code)
        {
            OnShareCode?.Invoke();
            ShareViaShareSheet(code);
        }

        private void GetContactsAccessStatus()
        {
            // Check access status
            var status = AddressBook.GetContactsAccessStatus();
            UnityEngine.Debug.Log($"status = {status}");

            // Fetch contacts
            AddressBook.ReadContacts(null, OnReadContactsFinish);
        }

        /// <summary>
        /// On success, logs the total count and at most the first 10 contacts, so with 25 contacts
        /// only indices 0 to 9 are printed; on failure, only the error is logged.
        /// </summary>
        private void OnReadContactsFinish(AddressBookReadContactsResult result, Error error)
        {
            if (error == null)
            {
                IAddressBookContact[] _contacts = result.Contacts;
                Debug.Log("Request to read contacts finished successfully.");
                Debug.Log("Total contacts fetched: " + _contacts.Length);

                // Print contact details
                Debug.Log("Below are the contact details (capped to first 10 results only):");

                for (int _iter = 0; _iter < _contacts.Length; _iter++)
                {
                    // Capping to first 10 records only
                    if (_iter >= 10)
                        break;

                    Debug.Log(string.Format("[{0}]: {1}", _iter, _contacts[_iter]));
                }
            }
            else
            {
                Debug.Log("Request to read contacts failed with error. Error: " + error);
            }
        }

        public void ShareViaShareSheet(string code)
        {
            // When sharing services are unavailable, this logs and returns without showing
            // anything or telling the caller.
            if (!SharingServices.IsAvailable())
            {
                Debug.LogError($"[SharingModel] SharingServices not available.");
                return;
            }

            // The sheet carries only the code as plain text.
            ShareSheet _shareSheet = ShareSheet.CreateInstance();

            _shareSheet.AddText(code);
            _shareSheet.Show();
        }
    }
}

// Stand-in for Voxel Busters Essential Kit (VoxelBusters.EssentialKit, VoxelBusters.CoreLibrary): this machine has
// no address book and no share sheet. Reading contacts is allowed and finds none; a share sheet shows nothing
// and ends as cancelled; asking for a store review shows nothing. Each is written to the log.
using UnityEngine;

namespace VoxelBusters.CoreLibrary
{
    public delegate void EventCallback<TResult>(TResult result, Error error);

    public class Error
    {
        readonly string description;

        public Error(string description) { this.description = description; }

        public override string ToString() { return description; }
    }
}

namespace VoxelBusters.EssentialKit
{
    using VoxelBusters.CoreLibrary;

    public enum AddressBookContactsAccessStatus
    {
        NotDetermined,
        Restricted,
        Denied,
        Authorized,
    }

    public interface IAddressBookContact
    {
    }

    public class ReadContactsOptions
    {
    }

    public class AddressBookReadContactsResult
    {
        internal AddressBookReadContactsResult(IAddressBookContact[] contacts) { Contacts = contacts; }

        public IAddressBookContact[] Contacts { get; }
    }

    public static class AddressBook
    {
        public static AddressBookContactsAccessStatus GetContactsAccessStatus()
        {
            return AddressBookContactsAccessStatus.Authorized;
        }

        public static void ReadContacts(ReadContactsOptions options, EventCallback<AddressBookReadContactsResult> callback)
        {
            callback?.Invoke(new AddressBookReadContactsResult(new IAddressBookContact[0]), null);
        }
    }

    public static class SharingServices
    {
        public static bool IsAvailable() { return true; }
    }

    public class ShareSheet
    {
        readonly System.Text.StringBuilder text = new System.Text.StringBuilder();

        ShareSheet() { }

        public static ShareSheet CreateInstance() { return new ShareSheet(); }

        public void AddText(string value) { text.Append(value); }

        public void Show()
        {
            Debug.Log("[ShareSheet] \"" + text + "\": no share sheet on this machine, cancelled");
        }
    }

    public static class RateMyApp
    {
        public static void AskForReviewNow(bool skipConfirmation = false)
        {
            Debug.Log("[RateMyApp] store review asked: no store on this machine");
        }
    }
}

// Named in a `using` only.
namespace VoxelBusters.EssentialKit.Utilities
{
    internal static class NamespaceMarker
    {
    }
}

/*
 * Swaps the inbox icon sprite between unread and read versions depending on whether unread
 * messages exist.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIButtonInbox : MonoBehaviour
{
    [SerializeField] private Image inboxIcon;
    [SerializeField] private Sprite inboxUnreadIcon;
    [SerializeField] private Sprite inboxReadIcon;

    public void SetState(bool hasUnreadMessages)
    {
        inboxIcon.sprite = hasUnreadMessages ? inboxUnreadIcon : inboxReadIcon;
    }
}

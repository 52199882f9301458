/*
 * Fills a player's footer with the name, character head, earned rings and one picture slot per
 * profile picture. Picture loads go through the shared player image cache, and each image lands in
 * its slot whenever the cache calls back; the slots themselves are turned on at once. An
 * end-of-frame coroutine then moves the name's left edge past the picture strip, so the name
 * follows however many pictures are shown.
 */
using System.Collections;
using System.Collections.Generic;
using Meldaren.Controllers;
using Meldaren.Data;
using Meldaren.Models;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Meldaren.UI
{
    public class UIUserFooter : MonoBehaviour
    {
        public GeniusesCatalogue GeniusesCatalogue;
        public TMP_Text UserName;
        public List<Image> PlayersPictures;
        public List<GameObject> PlayerPictureMasks;
        public RectTransform PlayersRect;
        public Image Character;
        public UIRings Rings;

        public Sprite EmptyPlayerImage;
        public Sprite NoProfilePicture;

        private UserFooterData data;

        [SerializeField] private float leftMargin = 200;

        public void Init(Player player, int targetedRings)
        {
            UpdatePlayersImage(player);
            UserName.text = player.Name;
            Character.sprite = GeniusesCatalogue.GetGeniusHeadSprite(player.CharacterName);
            Rings.UpdateEarnedRings(player, targetedRings);
        }

        private void UpdatePlayersImage(Player player)
        {
            ResetProfilePicture();

            // The player may have no more profile pictures than there are entries in
            // PlayersPictures and PlayerPictureMasks; a larger count indexes past the lists.
            for (var i = 0; i < player.ProfilePictures.Count; i++)
            {
                // Copying i gives each callback its own slot index; a for loop variable is shared,
                // so a callback that runs late would otherwise read the final count.
                var index = i;
                PlayersModel.PlayersImageCache.LoadPlayerImage(
                    player.ProfilePictures[index],
                    sprite =>
                    {
                        if (sprite != null)
                        {
                            PlayersPictures[index].sprite = sprite;
                            player.ProfileSprites[index] = PlayersPictures[index].sprite;
                        }
                        else
                        {
                            PlayersPictures[index].sprite = NoProfilePicture;
                        }
                    });

                // The slot shows EmptyPlayerImage, set by ResetProfilePicture, until its load
                // calls back.
                PlayersPictures[i].enabled = true;
                PlayerPictureMasks[i].SetActive(true);
            }

            RebuildLayout();
        }

        private void ResetProfilePicture()
        {
            foreach (var image in PlayersPictures)
            {
                image.sprite = EmptyPlayerImage;
                image.enabled = false;
            }

            foreach (var picture in PlayerPictureMasks)
            {
                picture.SetActive(false);
            }
        }

        public void RebuildLayout()
        {
            StartCoroutine(LayoutFix());
        }

        private IEnumerator LayoutFix()
        {
            // Reading the strip width at the end of the frame picks up any size change made after
            // the slots were toggled.
            yield return new WaitForEndOfFrame();

            // Example: a strip 300 wide with the default margin of 200 puts the name's left offset
            // at 500.
            var pos = PlayersRect.sizeDelta.x + leftMargin;
            UserName.GetComponent<RectTransform>().offsetMin =
                new Vector2(pos, UserName.GetComponent<RectTransform>().offsetMin.y);
        }
    }
}

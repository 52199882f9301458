/*
 * Reveals a text by spawning one particle object at each character, then fading the text in and
 * removing the particles. Init must run before Play: it hides the text, empties its character info
 * and creates the list that Play fills.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Meldaren.UI
{
    public class TextParticle : MonoBehaviour
    {
        public GameObject LetterParticle;

        private TMP_Text text;
        private List<GameObject> lettersParticle;
        private const float animationScale = 0.4f;

        public void Init()
        {
            text = GetComponent<TMP_Text>();
            text.textInfo.characterInfo = new TMP_CharacterInfo[0];
            lettersParticle = new List<GameObject>();

            text.alpha = 0;
        }

        public void Play()
        {
            StartCoroutine(PlayAnimation());
        }

        private IEnumerator PlayAnimation()
        {
            // Waiting for the end of the frame lets TextMeshPro fill characterInfo. Each particle
            // is placed at the midpoint of its character's top-left and bottom-right corners in
            // world space and parented to this object.
            yield return new WaitForEndOfFrame();
            foreach (TMP_CharacterInfo letterInfo in text.textInfo.characterInfo)
            {
                Vector3 positionTopLeft = transform.TransformPoint(letterInfo.topLeft);
                Vector3 positionBottomRight = transform.TransformPoint(letterInfo.bottomRight);
                Vector3 pos = Vector3.Lerp(positionTopLeft, positionBottomRight, 0.5f);

                GameObject letter = Instantiate(LetterParticle, pos, Quaternion.identity);
                letter.transform.parent = this.transform;
                lettersParticle.Add(letter);
            }

            // After a 0.5 second delay the text fades to full alpha over 0.2 seconds. Only then
            // are the particles destroyed and the list emptied, leaving it ready for the next
            // Play.
            text.DOFade(1, 0.2f).SetDelay(0.5f).OnComplete(() =>
            {
                foreach (var item in lettersParticle)
                {
                    Destroy(item);
                }

                lettersParticle.Clear();
            });
        }

        [ContextMenu("Test Animation")]
        public void TestAnimation()
        {
            Init();
            Play();
        }
    }
}

/*
 * Builds a pie-shaped wheel from hidden templates: a filled-image piece, a divider line and a text
 * label for each option in a SpinWheelData. Init destroys earlier clones, sizes the slices from
 * the option count and spawns the three parts at matching angles. FixLayout then snaps every clone
 * to its parent's local origin one frame later. SetWheelAngle turns the wheel to an absolute
 * angle.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Meldaren.Data;
using Meldaren.Data.Bonuses;

namespace Meldaren.UI
{
    public class UISpinWheel : MonoBehaviour
    {
        public GameObject Line;
        public GameObject LinesParent;

        public GameObject Piece;
        public GameObject PiecesParent;

        public GameObject Content;
        public GameObject ContentParent;

        public Transform WheelTransform;
        public List<Color> PieceColorCodes;

        private float fullAngle;               //angle allocated for a single piece, line and content pair
        private float halfAngle;

        private SpinWheelData spinWheelData;
        private List<GameObject> dynamicGameObjects = new List<GameObject>();

        /// <summary>
        /// This is read from spinWheelData on every use, so it is only valid once Init has stored
        /// the data.
        /// </summary>
        private int counter => spinWheelData.Options.Count;
        private float wheelAngleOffset = 180; //so wheel starts to the right and value field top

        public void Start()
        {
            // The templates stay hidden, and each clone is activated after it is placed.
            Line.SetActive(false);
            Piece.SetActive(false);
            Content.SetActive(false);
        }

        public void Init(SpinWheelData spinWheelData)
        {
            foreach (GameObject obj in dynamicGameObjects)
            {
                Destroy(obj);
            }

            dynamicGameObjects.Clear();

            this.spinWheelData = spinWheelData;

            // With 8 options, fullAngle is 45 and halfAngle is 22.5.
            fullAngle = 360 / counter;
            halfAngle = fullAngle / 2;
            for (int i = 0; i < counter; i++)
            {
                InstantiatePiece(i);
                InstantiateLine(i);
                InstantiateContent(i);
            }
            StartCoroutine(FixLayout());
        }

        public void SetWheelAngle(float angle)
        {
            // This overwrites the z rotation rather than adding to it.
            WheelTransform.localEulerAngles = new Vector3(0, 0, angle);
        }

        private void InstantiatePiece(int index)
        {
            GameObject piece = Instantiate(Piece, PiecesParent.transform.position, Quaternion.identity, PiecesParent.transform);
            piece.GetComponent<Image>().fillAmount = 1f / counter;
            // Colours cycle over at most half the option count. With 8 options and 6 colours,
            // maxColors is 4, so indexes 0 to 7 take colours 0, 1, 2, 3, 0, 1, 2, 3.
            int maxColors = Mathf.Min(PieceColorCodes.Count, counter / 2); // ensures color count is balanced based on amount of options and we won't have repetition
            int colorIndex = index % maxColors;
            piece.GetComponent<Image>().color = PieceColorCodes[colorIndex];
            // Pieces and lines share the angle -fullAngle*index + 180 - halfAngle. For 8 options,
            // index 1 lands at 112.5.
            piece.transform.RotateAround(PiecesParent.transform.position, Vector3.back, -fullAngle * index + wheelAngleOffset - halfAngle);
            piece.SetActive(true);
            dynamicGameObjects.Add(piece);
        }

        private void InstantiateLine(int index)
        {
            GameObject line = Instantiate(Line, LinesParent.transform.position, Quaternion.identity, LinesParent.transform);
            line.transform.RotateAround(PiecesParent.transform.position, Vector3.back, -fullAngle * index + wheelAngleOffset - halfAngle);
            line.SetActive(true);

            dynamicGameObjects.Add(line);
        }

        private void InstantiateContent(int index)
        {
            GameObject content = Instantiate(Content, ContentParent.transform.position, Quaternion.identity, ContentParent.transform);
            // The two halfAngle terms cancel, leaving -fullAngle*index + 180, so each label sits
            // halfAngle past its piece's line. For index 1 of 8 that is 135.
            content.transform.RotateAround(ContentParent.transform.position, Vector3.back, -fullAngle * index + halfAngle + wheelAngleOffset - halfAngle);
            content.transform.GetChild(0).GetComponent<TMPro.TMP_Text>().text = BonusSpinWheelView.GetFormattedOption(spinWheelData.Options[index]);
            content.SetActive(true);
            dynamicGameObjects.Add(content);
        }

        private IEnumerator FixLayout()
        {
            // This waits for layout to run, then zeroes local positions. Rotations set at spawn
            // are kept.
            yield return new WaitForEndOfFrame();

            foreach (GameObject obj in dynamicGameObjects)
            {
                obj.GetComponent<RectTransform>().localPosition = Vector3.zero;
            }
        }
    }
}

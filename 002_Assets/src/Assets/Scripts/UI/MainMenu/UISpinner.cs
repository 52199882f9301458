/*
 * Draws a wheel of win and loss slices, with one piece, divider line and label per option key.
 * Init takes the count from the option list, so the default of 8 only applies until then. Each
 * label reads LOSS! if the catalog maps its key to the YouLose reward type, and WIN! otherwise.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using DG.Tweening.Core.Easing;
using DG.Tweening.Plugins.Core.PathCore;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Meldaren.Data;

namespace Meldaren.UI
{
    public class UISpinner : MonoBehaviour
    {
        public GameObject Line;
        public GameObject LinesParent;

        public GameObject Piece;
        public GameObject PiecesParent;

        public GameObject Content;
        public GameObject ContentParent;
        public List<Color> PieceColorCodes;

        private float fullAngle;               //angle allocated for a single piece, line and content pair
        private float halfAngle;
        private int counter = 8;

        private List<string> spinWheelOptions;
        public RewardsCatalog SpinWheelRewardsCatalog;

        public void Start()
        {
            Line.SetActive(false);
            Piece.SetActive(false);
            Content.SetActive(false);
        }

        public void Init(List<string> spinWheelOptions)
        {
            this.spinWheelOptions = spinWheelOptions;
            counter = spinWheelOptions.Count;

            // This is float division, so 4 options give fullAngle 90 and halfAngle 45.
            fullAngle = 360f / counter;
            halfAngle = fullAngle / 2;
            for (int i = 0; i < counter; i++)
            {
                InstantiatePiece(i);
                InstantiateLine(i);
                InstantiateContent(i);
            }
        }

        private void InstantiatePiece(int index)
        {
            GameObject piece = Instantiate(Piece, PiecesParent.transform.position, Quaternion.identity, PiecesParent.transform);
            piece.GetComponent<Image>().fillAmount = 1f / counter;
            // Colours repeat once the palette runs out. With 3 colours, index 3 reuses colour 0.
            piece.GetComponent<Image>().color = PieceColorCodes[index % PieceColorCodes.Count];
            piece.transform.RotateAround(PiecesParent.transform.position, Vector3.back, fullAngle * index);
            piece.SetActive(true);
        }

        private void InstantiateLine(int index)
        {
            GameObject line = Instantiate(Line, LinesParent.transform.position, Quaternion.identity, LinesParent.transform);
            // Each line rotates about the pieces' centre at the same angle as its piece, so it
            // marks a slice edge.
            line.transform.RotateAround(PiecesParent.transform.position, Vector3.back, fullAngle * index);
            line.SetActive(true);
        }

        private void InstantiateContent(int index)
        {
            GameObject content = Instantiate(Content, ContentParent.transform.position, Quaternion.identity, ContentParent.transform);
            // The extra halfAngle centres the label in its slice. With 4 options, index 1 sits at
            // 135, between the lines at 90 and 180.
            content.transform.RotateAround(ContentParent.transform.position, Vector3.back, fullAngle * index + halfAngle);

            // This takes the first catalog entry whose key appears inside the option string.
            Rewards.Types reward = SpinWheelRewardsCatalog.Rewards.Find(x => spinWheelOptions[index].ToString().Contains(x.key)).rewards;
            
            content.transform.GetChild(0).GetComponent<TMPro.TMP_Text>().text = reward == Rewards.Types.YouLose ? "LOSS!" : "WIN!";

            content.SetActive(true);
        }
    }
}

/*
 * On Awake, for screens whose width-to-height ratio exceeds 1.7819, widens the CanvasScaler's
 * reference width and keeps its height; for example, a 2400×1080 screen with reference height 1080
 * gives a reference of 2400×1080.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasScaler))]
public class UICanvasScaler : MonoBehaviour {

    
    [HideInInspector] public Vector2 nominalSize;

    CanvasScaler canvasScaler => GetComponent<CanvasScaler>();


    void Awake() {
        nominalSize = canvasScaler.referenceResolution;

        var ratio = (float)Screen.width / (float)Screen.height;
        if (ratio > 1.7819f) {
            canvasScaler.referenceResolution = new Vector2(ratio * nominalSize.y, nominalSize.y);
        }
    }
}

using UnityEngine;

/// <summary>
/// Rotates 3 degrees about Z per frame, so spin speed follows frame rate.
/// </summary>
public class SpinTest : MonoBehaviour
{
    // Update is called once per frame
    void Update()
    {
        // Rotate around the Z-axis at 3 degrees per frame
        transform.Rotate(Vector3.forward * 3f);
    }
}

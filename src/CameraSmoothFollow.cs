using UnityEngine;

/// <summary>
/// Moves its camera smoothly toward the target, keeping the offset.
/// </summary>
public class CameraSmoothFollow : MonoBehaviour {
    public Transform Target;
    public Vector3 Offset = new Vector3(0f, 2f, -4f);
    public float Smoothness = 5f;

    void LateUpdate() {
        if (Target == null) return;
        transform.position = Vector3.Lerp(transform.position, Target.position + Offset, Smoothness * Time.deltaTime);
    }
}

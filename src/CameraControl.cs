using UnityEngine;

/// <summary>
/// The camera's controller in the presentation scene; PresentationOld only keeps a reference to it.
/// </summary>
public class CameraControl : MonoBehaviour
{
}

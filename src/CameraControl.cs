using UnityEngine;

/// <summary>
/// The camera's controller in the presentation scene; PresentationOld blocks it while time control is off.
/// </summary>
public class CameraControl : MonoBehaviour
{
	public bool block;
}

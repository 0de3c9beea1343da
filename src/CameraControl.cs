using UnityEngine;

/// <summary>
/// The camera's controller in the presentation scene. PresentationOld sets block on every frame
/// where the camera must stay still (no playground on screen).
/// </summary>
public class CameraControl : MonoBehaviour
{
	public bool block;
}

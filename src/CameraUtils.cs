/*
 * Measures how much of the world a camera shows at a given depth. It projects the bottom-left and
 * top-right screen corners into world space and takes their x and y differences. The variants
 * differ only in how depth becomes the projection distance and in whether they return the full or
 * the half size.
 */
using UnityEngine;


public static class CameraUtils {
    
    //Get camera Area size at a given depth
    public static Vector2 GetCameraAreaSize(float depth) {
        // Uses Camera.main, so the scene needs a camera tagged MainCamera.
        return GetCameraAreaSize(Camera.main, depth);
    }
    public static Vector2 GetCameraAreaSize(Camera camera, float depth) {
		// Depth is taken as a world z and turned into a distance from the camera by subtracting
		// the camera's z: a camera at z = -10 and depth 0 give 10.
		Vector3 realDepth = camera.ScreenToWorldPoint(new Vector3(0, 0, depth - camera.transform.position.z));
        Vector3 realEndDepth = camera.ScreenToWorldPoint(new Vector3(camera.pixelWidth, camera.pixelHeight, depth - camera.transform.position.z));
        return new Vector2(realEndDepth.x - realDepth.x, realEndDepth.y - realDepth.y);
    }
	public static Vector2 GetAreaSizeWRONG(this Camera camera, float depth) {
		Vector3 realDepth = camera.ScreenToWorldPoint(new Vector3(0, 0, depth - camera.transform.position.z));
		Vector3 realEndDepth = camera.ScreenToWorldPoint(new Vector3(camera.pixelWidth, camera.pixelHeight, depth - camera.transform.position.z));
		return new Vector2(realEndDepth.x - realDepth.x, realEndDepth.y - realDepth.y);
	}
	public static Vector2 GetAreaSize2(this Camera camera, float depth) {
		// Passes depth straight through as the distance from the camera.
		Vector3 realDepth = camera.ScreenToWorldPoint(new Vector3(0, 0, depth ));
		Vector3 realEndDepth = camera.ScreenToWorldPoint(new Vector3(camera.pixelWidth, camera.pixelHeight, depth ));
		return new Vector2(realEndDepth.x - realDepth.x, realEndDepth.y - realDepth.y);
	}
	public static Vector2 GetAreaSize(this Camera camera, float depth) {
		Vector3 realDepth = camera.ScreenToWorldPoint(new Vector3(0, 0, depth - camera.transform.position.z));
		Vector3 realEndDepth = camera.ScreenToWorldPoint(new Vector3(camera.pixelWidth, camera.pixelHeight, depth - camera.transform.position.z));
		// Halved, so the result is the half width and half height of the visible area.
		return new Vector2((realEndDepth.x - realDepth.x) * 0.5f, (realEndDepth.y - realDepth.y) * 0.5f);
	}

}

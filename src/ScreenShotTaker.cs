/*
 * Saves a PNG screenshot named after the current time, either at once or through
 * TakeScreenShotPaused. That path scales time to zero, takes the shot on the next Update and then
 * pauses the editor with Debug.Break.
 */
using System;
using lemon;
using UnityEngine;
using UnityEngineInternal;


[ExecuteInEditMode]
public class ScreenShotTaker : MonoBehaviour {

    /// <summary>
    /// Passed to Application.CaptureScreenshot as the factor that multiplies the capture
    /// resolution.
    /// </summary>
    public int superSize = 8;
    
    private bool m_takeShootNextFrameAndBreak;

    void Update() {
        if (m_takeShootNextFrameAndBreak) {
            m_takeShootNextFrameAndBreak = false;
            TakeScreenShot();
            Debug.Break();
        }
    }

    public void TakeScreenShotPaused() {
        TimeManager.Get().MultiplyTime(this, 0);
        m_takeShootNextFrameAndBreak = true;
    }
    public void TakeScreenShot() {
        string ID = System.DateTime.Now.ToString("dd-MM-yyyy HHmmss");
        string fileName = "screenshot " + ID + ".png";
        if (QualitySettings.antiAliasing != 0) {
            Debug.LogWarning("Taking screenshot witha a " + QualitySettings.antiAliasing + "x aliasing");
        }

        Camera.main.Render();

        Application.CaptureScreenshot(fileName, superSize);
        Debug.Log("Saved screenshot " + fileName);
    }

}

using UnityEngine;
using System;
using System.IO;
using System.Collections;


/// <summary>
/// Saves PNG screenshots into a per-run folder, on a timer and on the Screenshot button.
/// </summary>
public class ScreenCapture : MonoBehaviour {
	
	private string outputDir;
	private int fileCount;
	public float intervalBetweenShots = 1.5f;
	public bool recording = true;

	private void Awake () {
		SetUpDirectory();
		StartCoroutine("SaveScreenCapturesAtTimeIntervals");
		StartCoroutine("SaveScreenCapturesOnInput");
	}

	private void SetUpDirectory() {
		// Create a directory to save screen captures in.
		outputDir = "ScreenCaptures/" + DateTime.Now.ToString("yy-MM-dd HHmmss") + "/";
		// Use a file within the directory to force the creation of it.
		FileInfo testFile = new FileInfo(outputDir + "test.txt");
		// Creating the directory from the file's path also creates missing parents. test.txt
		// itself is never written.
		testFile.Directory.Create();
	}

	private IEnumerator SaveScreenCapturesOnInput() {
		while(true) {
			if(Input.GetButtonDown("Screenshot")) {
				StartCoroutine("CaptureScreenshot");
			}
			yield return null;
		}
	}

	private IEnumerator SaveScreenCapturesAtTimeIntervals() {
		while(true) {
			if(recording) {
				// While recording, one shot per interval. When turned off it polls every frame
				// until turned back on.
				yield return new WaitForSeconds(intervalBetweenShots);
				StartCoroutine("CaptureScreenshot");
			} else {
				yield return null;
			}
		}
	}

	private IEnumerator CaptureScreenshot() {

		// Wait until the frame is done.  Otherwise, you'll capture an
		// incomplete shot.
		yield return new WaitForEndOfFrame();
		
		// Make a screenshot.  First make an empty texture the same size
		// as the screen.
		int width = Screen.width;
		int height = Screen.height;
		// RGB24 drops alpha, and false skips mipmaps.
		Texture2D tex = new Texture2D(width, height, TextureFormat.RGB24, false);

		// Read the screen's pixels into the texture.
		tex.ReadPixels(new Rect(0, 0, width, height), 0, 0);

		// Only actually sets the texture.
		tex.Apply();

		// Encode it into PNG bytes.
		byte[] bytes = tex.EncodeToPNG();

		// Remove the texture.
		Destroy(tex);

		// Save each shot as a different file.
		using (FileStream file = new FileStream(outputDir + fileCount++ + ".png", FileMode.CreateNew)) {
			using(BinaryWriter writer = new BinaryWriter(file)) {
				writer.Write(bytes);
			}
		}
	}
}

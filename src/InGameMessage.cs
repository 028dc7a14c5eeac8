/*
 * Shows one tutorial message chosen by messageId, fading a canvas group in and back out while
 * puzzle input is off. The coroutine fades in over half a second, then waits for one key or click
 * or for five seconds. It then re-enables input and fades out, quickly after a press and slowly
 * after the timeout, before destroying itself. On non-handheld screens it follows MetaCam resize
 * events to choose how the canvas scales.
 */
using UnityEngine;
using System;
using System.Collections;
using UnityEngine.UI;


// A screen that appears during tutorial.
public class InGameMessage : MonoBehaviour {
	/// <summary>
	/// The number of presses that dismiss the message early.
	/// </summary>
	private static int eventThres = 1;
	
	public Text messageCopy;
	public MessageId messageId;
	public CanvasGroup canvasGroup;
	public CanvasScaler scaler;
	
	private float timer;
	
	void Start () {
		// An id with no case leaves the text empty, but the fade and the input block still run.
		string message = String.Empty;
		switch (messageId) {
			case MessageId.Tutorial1:
				message = "Connect the cyan blocks.";
				break;
			case MessageId.Tutorial2:
				message = "Move the white crate out of the way.";
				break;
			case MessageId.TutorialMoonPearl:
				message = "You found a moon pearl. If you get stuck on a puzzle, find this so you can move on. There is one in every puzzle.";
				break;
			case MessageId.TutorialMastery:
				message = "Illumination! Puzzle solved with all symbols covered by color blocks.";
				break;
			case MessageId.TutorialLocked:
				message = "Locked blocks cannot be moved.";
				break;
			case MessageId.TutorialEntangled:
				message = "Entangled blocks move together.";
				break;
			case MessageId.TutorialSleeping:
				message = "Set an active block next to a sleeping block to wake it up.";
				break;
			case MessageId.TutorialSticky:
				message = "Sticky blocks can only be moved with another block.";
				break;
			case MessageId.TutorialCaterpillar:
				message = "Caterpillar blocks are linked together.";
				break;
			case MessageId.TutorialHypno:
				message = "Hypno blocks put colored blocks to sleep.";
				break;
			case MessageId.TutorialFlip:
				message = "Flip blocks change sides when they move.";
				break;
		}
		
		canvasGroup.alpha = 0;
		messageCopy.text = message;
		
		StartCoroutine( FadeCoroutine() );
		
		if (!MetaCam.instance.handheld && scaler != null) {
			OnResize();
			MetaCam.instance.onResize += OnResize;
		}
	}
	
	private void OnDestroy () {
		// Uses the same test as the subscription in Start, plus a null check on MetaCam.instance.
		if (MetaCam.instance != null && !MetaCam.instance.handheld && scaler != null) {
			MetaCam.instance.onResize -= OnResize;
		}
	}
	
	private void OnResize () {
		// Landscape left matches height; any other orientation matches width.
		scaler.matchWidthOrHeight = MetaCam.instance.orientation == ScreenOrientation.LandscapeLeft ? 1 : 0;
	}
	
	private IEnumerator FadeCoroutine () {
		PuzzleController pc = PuzzleController.instance;
		pc.interactive = false;
		
		while (canvasGroup.alpha < 1) {
			canvasGroup.alpha += Time.deltaTime / 0.5f;
			yield return null;
		}
		
		int eventCount = 0;
		canvasGroup.alpha = 1;
		// Presses are counted only after the fade-in, and the five-second timer starts then too.
		while (eventCount < eventThres && timer < 5) {
			if (Input.anyKeyDown) {
				eventCount++;
			}
			timer += Time.deltaTime;
			yield return null;
		}

		pc.interactive = true;

		// A press gives a 0.5 second fade-out; a timeout gives 2 seconds.
		float dur = (eventCount >= eventThres) ? 0.5f : 2;
		
		while (canvasGroup.alpha > 0) {
			canvasGroup.alpha -= Time.deltaTime / dur;
			yield return null;
		}
		
		Destroy(gameObject);
	}
}

/*
 * Every 10 to 15 seconds, moves this object beside a random child of a random object tagged
 * "Sleep" and plays staggered tweens on each zs sprite: a fade in and out, growth from 0.15 to 0.5
 * scale, and an upward drift from its local origin. SyncResolution swaps those sprites for
 * same-named ones from the current sheet.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SleepZs : MonoBehaviour {

	public GameObject[] zs;

	void Start() {
		StartCoroutine(Zzz());
	}

	IEnumerator Zzz() {
		while (true) {
			yield return new WaitForSeconds(Random.Range(10f, 15f));

			GameObject[] sleepSprites = GameObject.FindGameObjectsWithTag("Sleep");
			if (sleepSprites != null && sleepSprites.Length > 0) {
				GameObject sleepSprite = sleepSprites[Random.Range(0, sleepSprites.Length)];
				Transform trans = sleepSprite.transform.GetChild(Random.Range(0, sleepSprite.transform.childCount));

				Vector3 p = trans.position;
				p.x += 0.23f;
				p.y += 0.07f;
				p.z = -5f;
				transform.position = p;

				// Each z starts 0.5 s after the one before, e.g. three zs start at 0, 0.5 and 1 s.
				float delay = 0f;
				foreach (GameObject z in zs) {
					LeanTween.alpha(z, 1f, 1f).setLoopPingPong().setLoopCount(2).setDelay(delay);
					z.transform.localScale = Vector3.one * 0.15f;
					z.transform.localPosition = Vector3.zero;
					LeanTween.scale(z, Vector3.one * 0.5f, 2f).setDelay(delay);
					LeanTween.moveLocal(z, new Vector3(0.15f, 1f), 4f).setDelay(delay).setEase(LeanTweenType.easeOutQuad);
					delay += 0.5f;
				}
			}
		}
	}

	public void SyncResolution() {
		foreach (GameObject z in zs) {
			SpriteRenderer rend = z.GetComponent<SpriteRenderer>();
			rend.sprite = MetaCam.instance.sprites.GetSpriteByName(rend.sprite.name);

		}
	}
}

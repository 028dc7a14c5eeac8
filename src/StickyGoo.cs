/*
 * Draws one end of a goo strand between two StickyGoo objects. While stretching, each end rotates
 * its stretch sprites toward its partner (goalGoo) and scales them with the distance; with
 * autobreak, a strand pulled past Block.DetachDistSqThresh removes itself from the holding block's
 * goos and breaks. Breaking shrinks both ends, spawns a particle burst between them and destroys
 * each end when its shrink tween completes. Grow and SetOverlay shape the goo sprite on the block
 * face.
 */
using UnityEngine;
using System.Collections;

public class StickyGoo : MonoBehaviour {

	private Transform _transform;
	/// <summary>
	/// Hides Component.transform with a lookup cached on first use.
	/// </summary>
	public Transform transform {
		get {
			if (_transform == null) {
				_transform = GetComponent<Transform>();
			}
			return _transform;
		}
	}

	public Transform[] stretches;
	public SpriteRenderer gooSprite;
	public Transform gooTrans;
	public int length = 1;
	public BlockEdge stickyEdge;
	public Block holdingBlock;

	private StickyGoo _goalGoo;
	public StickyGoo goalGoo {
		get {
			return _goalGoo;
		}
		set {
			_goalGoo = value;
		}
	}

	private Vector3 gooOffset;
	private bool activeStretch = false;
	/// <summary>
	/// A value of 1 makes the goo sprite's grow and break tweens use the x axis; any other value
	/// uses y.
	/// </summary>
	public int vertical = 0;
	public bool autobreak = false;

	// Use this for initialization
	void Start () {
		_transform = transform;
	}

	/// <summary>
	/// Runs each frame until goalGoo is cleared or activeStretch is off. Stretch is distance / 0.66
	/// capped at 1, e.g. 0.33 units apart gives x scale 0.5, and 0.66 or more gives 1.
	/// </summary>
	public IEnumerator StretchCoroutine() {
		while (_goalGoo != null && activeStretch) {
			Vector3 diff = _goalGoo.transform.position - _transform.position;
			float ang = Mathf.Atan2(diff.y, diff.x) * Mathf.Rad2Deg;
			Vector3 scale = new Vector3(Mathf.Min(diff.magnitude / 0.66f, 1f), 1f, 1f);
			foreach (Transform stretch in stretches) {
				stretch.rotation = Quaternion.Euler(0f, 0f, ang);
				stretch.localScale = scale;
			}
			if (autobreak && diff.sqrMagnitude > Block.DetachDistSqThresh) {
				// Whichever end of the pair is in holdingBlock.goos is removed before breaking.
				if (holdingBlock.goos.Contains(this)) {
					holdingBlock.goos.Remove(this);
				} else if (holdingBlock.goos.Contains(goalGoo)) {
					holdingBlock.goos.Remove(goalGoo);
				}
				Break();
				yield break;
			}
			yield return null;
		}
	}

	public IEnumerator AutoBreakStretchCoroutine() {
		while (_goalGoo != null && activeStretch) {
			Vector3 diff = _goalGoo.transform.position - _transform.position;
			float ang = Mathf.Atan2(diff.y, diff.x) * Mathf.Rad2Deg;
			Vector3 scale = new Vector3(Mathf.Min(diff.magnitude / 0.66f, 1f), 1f, 1f);
			foreach (Transform stretch in stretches) {
				stretch.rotation = Quaternion.Euler(0f, 0f, ang);
				stretch.localScale = scale;
			}
			// Checks the break distance whatever autobreak is set to, using a threshold 0.01 below
			// Block.DetachDistSqThresh.
			if (diff.sqrMagnitude > Block.DetachDistSqThresh - 0.01f) {
				if (holdingBlock.goos.Contains(this)) {
					holdingBlock.goos.Remove(this);
				} else if (holdingBlock.goos.Contains(goalGoo)) {
					holdingBlock.goos.Remove(goalGoo);
				}
				Break();
				yield break;
			}
			yield return null;
		}
	}

	/// <summary>
	/// Starts StretchCoroutine on this end and on its partner, each following its own goalGoo; does
	/// nothing without a partner.
	/// </summary>
	public void ActivateStretch(bool autoBreakFlag) {
		if (_goalGoo != null) {
			autobreak = autoBreakFlag;
			activeStretch = true;
			StartCoroutine(StretchCoroutine());
			_goalGoo.activeStretch = true;
			_goalGoo.StartCoroutine(goalGoo.StretchCoroutine());
		}
	}

	/// <summary>
	/// Only clears the flags; the coroutines end at their next loop check.
	/// </summary>
	public void DeactivateStretch() {
		if (activeStretch) {
			activeStretch = false;
		}
		if (_goalGoo != null && _goalGoo.activeStretch) {
			_goalGoo.activeStretch = false;
		}
	}

	/// <summary>
	/// Collapses the goo sprite on its axis, then tweens it back to full scale over 0.3 s with an
	/// elastic ease.
	/// </summary>
	public void Grow() {
		if (gooSprite != null) {
			if (vertical == 1) {
				Vector3 curScale = gooSprite.transform.localScale;
				curScale.x = 0f;
				gooSprite.transform.localScale = curScale;
				LeanTween.scaleX(gooSprite.gameObject, 1f, 0.3f).setEase(LeanTweenType.easeOutElastic);
			} else {
				Vector3 curScale = gooSprite.transform.localScale;
				curScale.y = 0f;
				gooSprite.transform.localScale = curScale;
				LeanTween.scaleY(gooSprite.gameObject, 1f, 0.3f).setEase(LeanTweenType.easeOutElastic);
			}
		}
	}

	public void Break() {
		activeStretch = false;
		LTDescr ltd = null;
		// Only the last stretch tween gets the completion callback, which destroys this object
		// after 0.07 s.
		foreach (Transform stretch in stretches) {
			ltd = LeanTween.scaleX(stretch.gameObject, 0f, 0.07f);
		}
		ltd.setOnComplete(OnBreakComplete);

		if (gooSprite != null) {
			if (vertical == 1) {
				LeanTween.scaleX(gooSprite.gameObject, 0f, 0.07f);
			} else {
				LeanTween.scaleY(gooSprite.gameObject, 0f, 0.07f);
			}
		}
		if (goalGoo != null) {
			// The plop goes halfway between the ends at z -5, turned 90 degrees for vertical goo;
			// the prefab is picked by length, so length 1 uses stickyPlopPrefabs[0].
			Vector3 plopPos = Vector3.Lerp(transform.position, goalGoo.transform.position, 0.5f);
			plopPos.z = -5f;
			ParticleSystem plopPart = (ParticleSystem)Instantiate(
				PuzzleController.instance.stickyPlopPrefabs[length - 1],
				plopPos,
				vertical == 1 ? Quaternion.Euler(0f, 0f, 90f) : Quaternion.identity
			);
			// The particle tint is the stretch color moved 20% toward white.
			plopPart.startColor = Color.Lerp(stretches[0].GetComponent<SpriteRenderer>().color, Color.white, 0.2f);
			// Tweening to its current x changes nothing visible; it only destroys the particle
			// object after 0.5 s.
			LeanTween.moveLocalX(plopPart.gameObject, plopPart.transform.localPosition.x, 0.5f)
				.setDestroyOnComplete(true);

			// The partner's link is cleared before its Break call, so it skips this block and the
			// mutual breaking stops after one step.
			goalGoo.activeStretch = false;
			goalGoo.goalGoo = null;
			goalGoo.Break();
		}
		goalGoo = null;
	}

	private void OnBreakComplete() {
		if (gooSprite != null) {
			Destroy(gooSprite.gameObject);
		}
		Destroy(gameObject);
	}

	public void SetColor(Color color) {
		foreach (Transform stretch in stretches) {
			stretch.GetComponent<SpriteRenderer>().color = color;
		}
		if (gooSprite != null) {
			gooSprite.color = color;
		}
	}

	public void SetOverlay(Cell normal, int len) {
		// A zero normal destroys the goo sprite at once and nulls its references, and later
		// methods check gooSprite for null.
		if (normal == Cell.zero) {
			DestroyImmediate(gooSprite.gameObject);
			gooSprite = null;
			gooTrans = null;
		} else {
			Spritesheet sheet = MetaCam.instance.sprites;
			if (normal.r == -1) {
				// The sprite name is the length plus a face suffix, e.g. len 2 with normal row -1
				// gives "2_bottom_sticky".
				gooSprite.sprite = sheet.GetSpriteByName(len + "_bottom_sticky");
			} else if (normal.r == 1) {
				gooSprite.sprite = sheet.GetSpriteByName(len + "_top_sticky");
				gooSprite.transform.position += normal * Block.PerspHeight;
			} else {
				// On a side face only column -1 swaps the sprite; any other column keeps the
				// current one.
				if (normal.c == -1) {
					gooSprite.sprite = sheet.GetSpriteByName(len + "_left_sticky");
				}

				// Small nudge up so it is definitely above goo base
				Vector3 tmpPos = gooSprite.transform.position;
				tmpPos.y += 0.08f;
				gooSprite.transform.position = tmpPos;
			}
		}
	}

	/// <summary>
	/// Swaps each stretch sprite and the goo sprite for the same-named one in the current sheet.
	/// </summary>
	public void SyncResolution() {
		foreach (Transform t in stretches) {
			SpriteRenderer rend = t.GetComponent<SpriteRenderer>();
			rend.sprite = MetaCam.instance.sprites.GetSpriteByName(rend.sprite.name);
		}
		if (gooSprite != null) {
			gooSprite.sprite = MetaCam.instance.sprites.GetSpriteByName(gooSprite.sprite.name);
		}
	}
}

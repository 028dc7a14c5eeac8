/*
 * Pools link sprites by type and sprite index. UnusedBlockLink takes a link from the matching pool
 * or instantiates one from the controller's prefab array for that type. FadeOut returns a link to
 * the pool when the tween completes, and CacheBlockLink can return one directly. The pool is
 * static, so every grid shares it.
 */
using UnityEngine;
using System.Collections.Generic;

public class BlockLink : MonoBehaviour {
	
	private int type, sprite;
	private SpriteRenderer _spriteRenderer;
	private Transform _transform;
	
	/// <summary>
	/// 3 types by 6 sprite indices; each list is created on first caching.
	/// </summary>
	private static List<BlockLink>[,] cache = new List<BlockLink>[3, 6];
	/// <summary>
	/// Taking the last entry avoids shifting the list. Scale is reset because FadeOut shrinks
	/// links; alpha is left to the caller.
	/// </summary>
	public static BlockLink UnusedBlockLink(int type, int sprite, Vector3 pos) {
		List<BlockLink> curCache = cache[type, sprite];
		if (curCache != null && curCache.Count > 0) {
			int index = curCache.Count - 1;
			BlockLink link = curCache[index];
			link.transform.position = pos;
			link.transform.localScale = Vector3.one;
			link.gameObject.SetActive(true);
			curCache.RemoveAt(index);
			return link;
		}
		
		BlockLink[] prefabs = null;
		switch (type) {
			case 0: prefabs = PuzzleController.instance.linkPrefabs; break;
			case 1: prefabs = PuzzleController.instance.flipLinkPrefabs; break;
			case 2: prefabs = PuzzleController.instance.trainLinkPrefabs; break;
		}
		BlockLink newLink = (BlockLink)Instantiate(prefabs[sprite], pos, Quaternion.identity);
		// Storing type and sprite lets CacheBlockLink return the link to the matching pool.
		newLink.type = type;
		newLink.sprite = sprite;
		
		return newLink;
	}
	public static void CacheBlockLink(BlockLink link) {
		if (cache[link.type, link.sprite] == null) cache[link.type, link.sprite] = new List<BlockLink>();
		link.gameObject.SetActive(false);
		cache[link.type, link.sprite].Add(link);
	}
	/// <summary>
	/// Only empties the lists and destroys no objects.
	/// </summary>
	public static void ClearCache() {
		foreach (List<BlockLink> curCache in cache) {
			if (curCache != null) curCache.Clear();
		}
	}
	
	
	public SpriteRenderer spriteRenderer {
    	get {
    		if (_spriteRenderer == null) _spriteRenderer = base.GetComponent<SpriteRenderer>();
    		return _spriteRenderer;
    	}
    }
	
	public Transform transform {
        get {
    		if (_transform == null) _transform = base.GetComponent<Transform>();
    		return _transform;
    	}
	}
	
	/// <summary>
	/// Cancelling first lets the new 0.8-second fade replace any running tween.
	/// </summary>
	public void Fade(float alpha, LeanTweenType ease) {
		LeanTween.cancel(gameObject);
		LeanTween.alpha(gameObject, alpha, 0.8f).setEase(ease);
	}
	
	/// <summary>
	/// Fades out and shrinks over 0.25 seconds, then pools the link.
	/// </summary>
	public void FadeOut() {
		LeanTween.cancel(gameObject);
		LeanTween.alpha(gameObject, 0, 0.25f).setOnComplete(OnCompleteFadeOut);
		LeanTween.scale(gameObject, new Vector3(0.5f, 0.5f, 1), 0.25f);
	}
	
	private void OnCompleteFadeOut() {
		CacheBlockLink(this);
	}
}

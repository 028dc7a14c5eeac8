using UnityEngine;

public class Ditty : MonoBehaviour {

	// Use this for initialization
	void Start () {
		DontDestroyOnLoad(gameObject);
	}
	
	// Update is called once per frame
	void Update () {
		if (!audio.isPlaying) {
			Destroy(this.gameObject);
		}
	}
}

/*
 * Plays background music as randomized playlists. StartPlaylist picks a track list, plays one clip
 * at once and starts a coroutine that waits for each clip to end, rests 10 to 30 seconds when a
 * rest is due, then plays another. PlayNewTrack refills the candidate pool from the current
 * chapter's slice of the list and keeps a short history to limit repeats. The music and sound
 * toggles persist in PlayerPrefs, and the first enabled instance is kept in a static field.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Span of indices where end is one past the last, so Range(1, 4) covers indices 1 to 4.
/// </summary>
public struct Range {
  public int location;
  public int length;

  public Range(int loc, int len) {
    this.location = loc;
    this.length = len;
  }

  public int end {
    get { return location + length; }
  }

  public override string ToString() {
    return string.Format ("[Range: ({0}, {1})]", this.location, this.length);
  }
}

public class Music : MonoBehaviour {
  public static string MusicPref = "Music";
  public static string SoundPref = "Sound";

  static Music _instance;
  public static Music instance {
    get { return _instance; }
  }

  static string[] menuTracks = new string[] {
    "Selected Puzzle",
    "Unselected Puzzle"
  };

  static string[] puzzleTracks = new string[] {
    "Unselected Puzzle",
    "Meditate Away",
    "Ambient Tree",
    "You Might Arrive",
    "An Epoch of Trifle",
    "New Song For Solving",
    "Ambient One",
    "Catch That",
    "Yearning Star Chase",
    "Victor Night",
    "Himalayan Stag",
    "You Are Completely Lost",
    "Despite Finding It",
    "Filling the Dream Basin",
    "This World Shapen",
    "Ambient Too",
    "Cocoa Sprint"
  };

  /// <summary>
  /// Indexed by chapter: chapter 0 uses only puzzleTracks[0], later chapters start at 1, e.g.
  /// chapter 2 has length 6 and covers indices 1 to 6.
  /// </summary>
  static int[] PuzzleRangeLengths = new int[] {
    1,
    4, 6, 8, 10, 11, 12, 13, 14, 15, 16
  };

  AudioSource _audio;
  public AudioSource audio {
    get {
      if (_audio == null) { _audio = GetComponent<AudioSource>(); }
      return _audio;
    }
  }

  public bool sounds {
    get { return PlayerPrefs.GetInt(SoundPref, 1) != 0; }
    set {
      PlayerPrefs.SetInt(SoundPref, value ? 1 : 0);
      AudioListener.volume = value ? 1 : 0;
    }
  }

  public bool music {
    get { return PlayerPrefs.GetInt(MusicPref, 1) != 0; }
    set {
      PlayerPrefs.SetInt(MusicPref, value ? 1 : 0);
      if (value) { Play(); } else { Stop(); }
    }
  }

  List<string> history = new List<string>();
  List<string> available = new List<string>();
  string[] currentPlaylist;
  Range range;

  bool hasPlayedMainMenuTrack = false;

  void Start () {
    // Music ignores AudioListener.volume, so the sounds toggle, which zeroes the listener,
    // silences effects but not music.
    this.audio.ignoreListenerVolume = true;
    AudioListener.volume = this.sounds ? 1 : 0;
  }

  void OnEnable() {
    // Later duplicates destroy only this component, not their GameObject.
    if (_instance == null) {
      _instance = this;
    } else {
      Destroy(this);
    }
  }

  void OnApplicationPause (bool pauseStatus) {
    // On resume the music is muted, then fades in over 1.5 s after 0.5 s; on pause it is muted.
    if (!pauseStatus && this.music) {
      this.audio.volume = 0;
      FadeIn(1.5f, 0.5f);
    } else if (pauseStatus && this.music) {
      this.audio.volume = 0;
    }
  }

  // Public interface

  public void Play () {
    if (GameControl.instance.currentPuzzleName == null) {
      this.PlayMenuMusic();
    } else {
      this.PlayPuzzleMusic();
    }
  }

  public void PlayPuzzleMusic () {
    StartPlaylist(puzzleTracks);
  }

  public void PlayMenuMusic () {
    StartPlaylist(menuTracks);
  }

  public void Stop () {
    if (this.currentPlaylist != null) {
      // Clearing currentPlaylist makes the coroutine exit at its next check; clearing shouldRest
      // ends any rest wait.
      shouldRest = false;
      this.currentPlaylist = null;
      if (this.audio.isPlaying) {
        this.audio.Stop();
      }
    }
  }

  public void Next () {
    // Once the clip stops, the coroutine sees isPlaying false within five seconds and picks the
    // next track, after a rest if one is due.
    this.audio.Stop();
  }

  public void FadeOut (float dur) {
    LeanTween.cancel(gameObject);
    LeanTween.value(gameObject, OnUpdateVolume, 1, 0, dur).setOnComplete(OnCompleteFadeOut);
  }

  public void FadeIn (float dur, float delay) {
    this.audio.volume = 0;
    LeanTween.cancel(gameObject);
    LeanTween.value(gameObject, OnUpdateVolume, 0, 1, dur).setDelay(delay);
  }

  public void StartPlaylist (string[] tracks) {
    // The playlist comparison is by array reference, so passing the current array again does
    // nothing.
    if (PlayerPrefs.GetInt(MusicPref, 1) != 0 && this.currentPlaylist != tracks) {
      this.currentPlaylist = tracks;
      this.history.Clear();
      this.available.Clear();
      this.audio.volume = 1;
      if (this.audio.isPlaying) {
        this.audio.Stop();
      }

      this.shouldRest = false;

      // If a coroutine is already looping, it picks up the new playlist after its current wait,
      // with no rest because shouldRest was just cleared.
      if (!this.coroutineRunning) {
        this.shouldRest = true;
        this.PlayNewTrack();
        StartCoroutine(PlaylistCoroutine());
      }
    }
  }

  void UpdateAvailableTracks () {
    // Menu playlist: the first call ever offers menuTracks[0], and every later call offers
    // menuTracks[1], with history reset each time.
    if (currentPlaylist == menuTracks) {
      this.history.Clear();
      this.available.Clear();
      this.range = new Range(0, 1);
      if (!hasPlayedMainMenuTrack) {
        this.hasPlayedMainMenuTrack = true;
        this.available.Add(menuTracks[0]);
      } else {
        this.available.Add(menuTracks[1]);
      }
    } else {
      // A negative chapter index clamps to chapter 0.
      int chapterIndex = Mathf.Max(GameControl.instance.currentChapterIndex, 0);

      this.range = new Range(chapterIndex == 0 ? 0 : 1, PuzzleRangeLengths[chapterIndex]);

      for (int i = this.range.location; i < this.range.end; i += 1) {
        string trackName = this.currentPlaylist[i];
        if (!this.history.Contains(trackName) && !this.available.Contains(trackName)) {
          this.available.Add(trackName);
        }
      }
    }
  }

  void UpdateHistory (string trackName) {
    this.history.Add(trackName);
    // After adding, history keeps at most min(8, range.length) - 1 tracks and returns the oldest
    // to available. With a length-1 range the only track goes straight back into available, so it
    // can repeat.
    if (this.history.Count >= Mathf.Min(8, this.range.length)) {
      this.available.Add(this.history[0]);
      this.history.RemoveAt(0);
    }
    this.available.Remove(trackName);
  }

  void PlayNewTrack () {
    // The previous clip's asset is unloaded before the next is loaded.
    if (this.audio.clip != null) {
      Resources.UnloadAsset(this.audio.clip);
      this.audio.clip = null;
    }

    this.UpdateAvailableTracks();

    // With empty history and more than four candidates, the pick is among the last four in
    // available. For example, with 6 available, Random.Range(1, 5) gives 1 to 4, which selects
    // index 5 down to 2.
    string trackName = history.Count == 0 && available.Count > 4 ?
      available[available.Count - Random.Range(1, 5)] : available[Random.Range(0, available.Count)];

    this.UpdateHistory(trackName);

    // Clips load by track name from the Resources folder Music.
    this.audio.clip = Resources.Load<AudioClip>("Music/" + trackName);
    this.audio.Play();
  }

  bool coroutineRunning = false;
  bool shouldRest = false;

  IEnumerator PlaylistCoroutine () {
    this.coroutineRunning = true;
    while (true) {
      do {
        // Polls every five seconds, so the end of a track is noticed up to five seconds late.
        yield return new WaitForSeconds(5f);
      } while (this.audio.isPlaying);

      if (this.currentPlaylist == null) { break; }

      if (shouldRest) {
        // Rest!
        float restTimer = Random.Range(10f, 30f);
        // The rest counts down in half-second steps and ends early once Stop, StartPlaylist or a
        // fade-out clears shouldRest.
        while (restTimer > 0 && shouldRest) {
          restTimer -= 0.5f;
          yield return new WaitForSeconds(0.5f);
        }
      }

      if (this.currentPlaylist == null) { break; }

      this.PlayNewTrack();
      // A rest is due after each track the coroutine plays.
      this.shouldRest = true;
    }
    this.coroutineRunning = false;
  }

  void OnUpdateVolume (float v) {
    this.audio.volume = v;
  }

  void OnCompleteFadeOut () {
    // Clears the playlist so the coroutine exits, and restores volume to 1 so a later
    // StartPlaylist is audible.
    this.shouldRest = false;
    this.currentPlaylist = null;
    this.audio.volume = 1;
    this.audio.clip = null;
  }
}

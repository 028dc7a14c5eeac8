/*
 * Keeps the player's saved progress and the chapter and puzzle catalogue for the whole game.
 * GameControl is one persistent component. When enabled, it reads GameData from a binary file,
 * loads the Chapter list from a text asset, repairs chapter and puzzle progress so they agree, and
 * sends new players straight to the first puzzle. Play code moves the current chapter and puzzle
 * pointers and records puzzle results through the setters. These results roll up into chapter
 * state, unlocks and the pending chapterToComplete and chapterToUnlock flags. Getters hand out
 * copies of stored records, and Save writes the whole GameData back.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Serialized progress record; it implements ISerializable so that reading can handle a stream that
/// lacks some entries.
/// </summary>
[Serializable]
class GameData : ISerializable
{
    /// <summary>
    /// Starts at -1, so a fresh save has no chapter selected.
    /// </summary>
    public int currentChapter = -1;
    public string currentPuzzle;
    /// <summary>
    /// Pending chapter completion and unlock, stored as chapter indices; -1 means nothing is
    /// pending, and -2 in chapterToComplete marks that the last puzzle chapter was finished.
    /// </summary>
    public int chapterToComplete = -1;
    public int chapterToUnlock = -1;
    public List<ChapterData> chapters;
    public List<PuzzleData> puzzles;
    public bool moonPearlTutorial;
    public bool glyphTutorial;

    public GameData()
    {
        chapters = new List<ChapterData>(10); // special(2) + puzzle-chapters(8)
        puzzles = new List<PuzzleData>(163); // special(11) + ch1(16) ... ch8(80)
    }

    public GameData(SerializationInfo info, StreamingContext context)
    {
        currentChapter = info.GetInt32("currentChapter");
        currentPuzzle = info.GetString("currentPuzzle");
        chapters = (List<ChapterData>)info.GetValue("chapters", typeof(List<ChapterData>));
        puzzles = (List<PuzzleData>)info.GetValue("puzzles", typeof(List<PuzzleData>));
        moonPearlTutorial = info.GetBoolean("moonPearlTutorial");
        glyphTutorial = info.GetBoolean("glyphTutorial");
        // GetObjectData writes eight entries. A stream with fewer lacks the two chapter fields, so
        // they default to -1 rather than failing on a missing name.
        if (info.MemberCount < 8)
        {
            chapterToComplete = -1;
            chapterToUnlock = -1;
        }
        else
        {
            chapterToComplete = info.GetInt32("chapterToComplete");
            chapterToUnlock = info.GetInt32("chapterToUnlock");
        }
    }

    public void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        info.AddValue("currentChapter", currentChapter);
        info.AddValue("currentPuzzle", currentPuzzle);
        info.AddValue("chapters", chapters);
        info.AddValue("puzzles", puzzles);
        info.AddValue("moonPearlTutorial", moonPearlTutorial);
        info.AddValue("glyphTutorial", glyphTutorial);
        info.AddValue("chapterToComplete", chapterToComplete);
        info.AddValue("chapterToUnlock", chapterToUnlock);
    }

    /// <summary>
    /// Linear search by name that returns the stored record itself, and the first match wins. With
    /// create set, a missing name gets a new Unsolved record appended; otherwise the result is
    /// null.
    /// </summary>
    public ChapterData GetChapterData(string name, bool create)
    {
        foreach (ChapterData cd in chapters)
        {
            if (cd.name == name)
                return cd;
        }
        if (create)
        {
            ChapterData newData = new ChapterData(name);
            chapters.Add(newData);
            return newData;
        }
        else
            return null;
    }

    /// <summary>
    /// Same lookup for puzzles, except that a null name means the current puzzle.
    /// </summary>
    public PuzzleData GetPuzzleData(string name, bool create)
    {
        if (name == null)
            name = currentPuzzle;
        foreach (PuzzleData pd in puzzles)
        {
            if (pd.name == name)
                return pd;
        }
        if (create)
        {
            PuzzleData newData = new PuzzleData(name);
            puzzles.Add(newData);
            return newData;
        }
        else
            return null;
    }
}

[Serializable]
public class ChapterData
{
    public string name;
    public ProgressState state;
    public bool moonPearl;

    /// <summary>
    /// Leaves name null and state at the enum's default value; Clone builds its copy through this
    /// constructor.
    /// </summary>
    public ChapterData()
    {
    }

    public ChapterData(string aName)
    {
        state = ProgressState.Unsolved;
        name = aName;
    }

    /// <summary>
    /// Copies every field, so callers of GameControl's getters can't change stored progress through
    /// the returned object.
    /// </summary>
    public ChapterData Clone()
    {
        return new ChapterData { 
            name = name, 
            state = state,
            moonPearl = moonPearl,
        };
    }
}

[Serializable]
public class PuzzleData
{
    public string name;
    public ProgressState state;
    public bool moonPearl;
    public float bestTime;
    public int leastMoves;
    public int difficultyRating;
    public int funRating;

    public PuzzleData()
    {
    }

    public PuzzleData(string aName)
    {
        state = ProgressState.Unsolved;
        name = aName;
    }

    public PuzzleData Clone()
    {
        return new PuzzleData { 
            name = name, 
            state = state, 
            moonPearl = moonPearl,
            bestTime = bestTime,
            leastMoves = leastMoves,
            difficultyRating = difficultyRating,
            funRating = funRating,
        };
    }
}

[Serializable]
public sealed class Chapter
{
    public string name;
    public List<PuzzleName> puzzleNames;
    
    public Chapter(string aName)
    {
        name = aName;
        puzzleNames = new List<PuzzleName>();
    }

    /// <summary>
    /// Position of the named puzzle in puzzleNames, or -1 when it is absent.
    /// </summary>
    public int IndexOfPuzzle(string aName)
    {
        int index = 0;
        foreach (PuzzleName pn in puzzleNames)
        {
            if (pn.name == aName)
                return index;
            ++index;
        }
        return -1;
    }

    public bool ContainsPuzzle(string aName)
    {
        foreach (PuzzleName pn in puzzleNames)
        {
            if (pn.name == aName)
                return true;
        }
        return false;
    }
}

/**
 * Global game state.
 */
public class GameControl : MonoBehaviour
{
    /// <summary>
    /// Ordered catalogue of chapters, filled from namesAsset by LoadChapterList; chapter indices
    /// throughout this class index into it.
    /// </summary>
    public List<Chapter> chapterList;
    public TextAsset namesAsset;
    
    /// <summary>
    /// The single progress record. Load creates or reads it before anything else, because most
    /// properties below go straight to its fields.
    /// </summary>
    private GameData data;

    public int chapterToComplete {
        get { return data.chapterToComplete; }
        set { data.chapterToComplete = value; }
    }

    public int chapterToUnlock {
        get { return data.chapterToUnlock; }
        set { data.chapterToUnlock = value; }
    }

    private static GameControl _instance;
    /// <summary>
    /// Appended to Application.persistentDataPath to form the file path that Save and Load share.
    /// </summary>
    private static string DataPath = "/data.dat";

    private string FLURRY_API = "YOUR_FLURRY_API_KEY";

    /// <summary>
    /// Deserializes the chapter list from the asset's bytes; a failure is only logged and leaves
    /// chapterList as it was. Afterwards the stored position is checked against the list.
    /// </summary>
    public void LoadChapterList() {
        if (namesAsset != null) {
            try {
                using (MemoryStream stream = new MemoryStream(namesAsset.bytes)) {
                    BinaryFormatter bf = new BinaryFormatter();
                    chapterList = (List<Chapter>) bf.Deserialize(stream);
                }
            } catch (Exception e) {
                Debug.Log(e.Message);
            }
        } else {
            Debug.Log("names asset file is null!");
            chapterList = new List<Chapter>(1);
        }
        // Chapter and puzzle are reset together here. ChapterHasPuzzle is also false for any
        // negative index, so with currentChapterIndex -1 the next branch clears the puzzle name
        // and logs the message.
        if (currentChapterIndex >= chapterList.Count) {
            // can't go to this puzzle
            currentChapterIndex = -1;
            currentPuzzleName = null;
        } else if (!this.ChapterHasPuzzle(currentChapterIndex, currentPuzzleName)) {
            Debug.Log("Current puzzle not found!");
            currentPuzzleName = null;
        }
    }

    public static GameControl instance
    {
        get { return _instance; }
    }

    private void OnEnable()
    {
        // The first enabled instance survives scene loads and becomes the shared instance. Any
        // later copy destroys itself before reaching Load, so duplicates never read the save file.
        if (!_instance) {
            DontDestroyOnLoad(gameObject);
            _instance = this;
        }
        else if (_instance != this) {
            Destroy(gameObject);
            return;
        }

        // Runs on every enable of the surviving instance and rereads the file into data.
        Load();
    }

    private void Start()
    {
        // Note: flurry crash logging starts when we start session
        if (_instance == this) {
            // Only the shared instance opens the analytics session. OnDestroy closes it, and
            // OnApplicationPause closes or reopens it as the app pauses and resumes.
            FlurryAgent.Instance.setCrashReportingEnabled(true);
            FlurryAgent.Instance.onStartSession(FLURRY_API);
        }
        Application.targetFrameRate = 60; // iPad does 60
        // Ties the physics step to the frame rate: 60 frames per second gives a fixed step of
        // 1/60, about 0.0167 seconds.
        Time.fixedDeltaTime = 1.0f / Application.targetFrameRate;
        PuzzleController.PhysicsIterations = 3; // 3 = default, 4 = better
        // There may be confusion with two touches on one object.
        Input.multiTouchEnabled = false;
    }

    private void OnDestroy()
    {
        if (_instance == this) {
            FlurryAgent.Instance.onEndSession();
            _instance = null;
        }
    }

    private void OnApplicationPause(bool pauseStatus)
    {
        if (_instance == this) {
            if (!pauseStatus) {
                FlurryAgent.Instance.onStartSession(FLURRY_API);
            } else {
                FlurryAgent.Instance.onEndSession();
            }
        }
    }

    /**
     * Index of the current chapter, or < 0 to go to the puzzle selector
     */
    public int currentChapterIndex {
        get { return data.currentChapter; }
        set { data.currentChapter = value; }
    }

    /// <summary>
    /// Null when the stored index is negative or past the end of chapterList.
    /// </summary>
    public string currentChapterName {
        get {
            if (data.currentChapter >= 0 && data.currentChapter < chapterList.Count)
                return chapterList[data.currentChapter].name;
            else
                return null;
        }
    }

    /// <summary>
    /// -1 when the chapter index is out of range or the current puzzle isn't in that chapter.
    /// </summary>
    public int currentPuzzleIndex {
        get {
            if (data.currentChapter >= 0 && data.currentChapter < chapterList.Count)
                return chapterList[data.currentChapter].IndexOfPuzzle(data.currentPuzzle);
            else
                return -1;
        }
    }

    /**
     * Name of the current puzzle. The current chapter must include this puzzle
     */
    public string currentPuzzleName {
        get { return data.currentPuzzle; }
        set { data.currentPuzzle = value; }
    }

    /// <summary>
    /// Picks a tutorial message from the position. Chapter 0 shows one for its first two puzzles,
    /// and chapters 2 to 8 for their first puzzle only. For example, chapter 5 puzzle 0 yields
    /// TutorialSticky, while chapter 0 puzzle 2 returns None because the else branch is not tried.
    /// </summary>
    public MessageId MessageIdForCurrentPuzzle() {
        if (currentChapterIndex == 0) {
            switch (currentPuzzleIndex) {
                case 0: return MessageId.Tutorial1;
                case 1: return MessageId.Tutorial2;
            }
        } else if (currentPuzzleIndex == 0) {
            switch (currentChapterIndex) {
            case 2: return MessageId.TutorialLocked;
            case 3: return MessageId.TutorialEntangled;
            case 4: return MessageId.TutorialSleeping;
            case 5: return MessageId.TutorialSticky;
            case 6: return MessageId.TutorialCaterpillar;
            case 7: return MessageId.TutorialHypno;
            case 8: return MessageId.TutorialFlip;
            }
        }
        return MessageId.None;
    }

    /// <summary>
    /// False for an out-of-range index, so it also catches an invalid current chapter.
    /// </summary>
    public bool ChapterHasPuzzle(int chapterIndex, string puzzleName) {
        if (chapterIndex >= 0 && chapterIndex < chapterList.Count) {
            foreach (PuzzleName pn in chapterList[chapterIndex].puzzleNames) {
                if (puzzleName == pn.name)
                    return true;
            }
        }
        return false;
    }

    /**
     * Go to the play next puzzle. Set to the first puzzle in the next chapter if at the last one.
     * Sets currentPuzzle to null if for some reason the game is in the wrong state.
     */
    public void SetCurrentPuzzleToNext() {
        // Only the first 16 puzzles of a chapter count. index stays -1 when there is no current
        // chapter or its puzzle isn't found, and that leads to the chapter-advance branch.
        int index = -1;
        Chapter cur = null;
        int numPuzzles = 16;
        if (currentChapterIndex >= 0) {
            cur = chapterList[currentChapterIndex];
            if (cur.puzzleNames.Count < numPuzzles)
                numPuzzles = cur.puzzleNames.Count;
            index = cur.IndexOfPuzzle(currentPuzzleName);
        }
        // A pending completion or unlock sends the player back to the selector instead of to the
        // next puzzle.
        if (chapterToComplete >= 0 || chapterToUnlock >= 0) {
            // didn't click continue button!
            currentChapterIndex = -1;
            currentPuzzleName = null;
        } else if (index >= numPuzzles - 1 || index < 0) {
            // Chapters 1 up to Count-3 advance, while chapter 0 and the final chapter go back to
            // the selector. With 10 chapters, finishing chapter 3 moves to chapter 4 with no
            // puzzle name. Finishing chapter 8 (Count-2) sets chapterToComplete to -2 and returns
            // to the selector.
            if (currentChapterIndex > 0 && currentChapterIndex < chapterList.Count - 2) {
                ++currentChapterIndex;
            } else if (currentChapterIndex == chapterList.Count - 2) {
                // puzzles done: triggers win scene
                currentChapterIndex = -1;
                chapterToComplete = -2;
            } else {
                currentChapterIndex = -1;
            }
            currentPuzzleName = null;
        } else {
            // index is below numPuzzles-1 here, so index+1 lies inside the list.
            currentPuzzleName = cur.puzzleNames[index + 1].name;
        }
    }

    public bool moonPearlTutorial {
        get { return data.moonPearlTutorial; }
        set { data.moonPearlTutorial = value; }
    }

    public bool glyphTutorial {
        get { return data.glyphTutorial; }
        set { data.glyphTutorial = value; }
    }
    
    /**
     * Returns null if there is no chapter data
     */
    public ChapterData GetChapterData(string name) {
        // Looks up without creating a record and hands the caller a copy.
        ChapterData cd = data.GetChapterData(name, false);
        if (cd != null)
            return cd.Clone();
        else
            return null;
    }

    /// <summary>
    /// Creates the chapter record when it is missing and changes the stored record in place.
    /// </summary>
    public void SetChapterState(string name, ProgressState state) {
        ChapterData cd = data.GetChapterData(name, true);
        cd.state = state;
    }

    public void SetChapterMoonPearl(string name, bool moonPearl) {
        ChapterData cd = data.GetChapterData(name, true);
        cd.moonPearl = moonPearl;
    }

    public string GetChapterName(int chapterIndex) {
        if (chapterIndex >= 0 && chapterIndex < chapterList.Count) {
            return chapterList[chapterIndex].name;
        }
        return null;
    }

    public string GetPuzzleName(int chapterIndex, int puzzleIndex) {
        if (chapterIndex >= 0 && chapterIndex < chapterList.Count) {
            List<PuzzleName> names = chapterList[chapterIndex].puzzleNames;
            if (puzzleIndex >= 0 && puzzleIndex < names.Count) {
                return names[puzzleIndex].name;
            }
        }
        return null;
    }

    public int GetPuzzleIndex(int chapterIndex, string puzzleName) {
        if (chapterIndex >= 0 && chapterIndex < chapterList.Count) {
            return chapterList[chapterIndex].IndexOfPuzzle(puzzleName);
        }
        return -1;
    }

    /**
     * Returns null if there is no puzzle data
     */
    public PuzzleData GetPuzzleData(string name = null) {
        PuzzleData pd = data.GetPuzzleData(name, false);
        if (pd != null)
            return pd.Clone();
        else
            return null;
    }

    /// <summary>
    /// Reading with create set adds an Unsolved record for an unknown puzzle, so an unseen puzzle
    /// reports Unsolved instead of failing. The other puzzle getters below behave the same way.
    /// </summary>
    public ProgressState GetPuzzleState(string name = null) {
        PuzzleData pd = data.GetPuzzleData(name, true);
        return pd.state;
    }
    
    public void SetPuzzleState(string name, ProgressState state) {
        PuzzleData pd = data.GetPuzzleData(name, true);
        pd.state = state;
    }

    /// <summary>
    /// Runs after a result on the current puzzle. Finishing the last of the chapter's first 16
    /// puzzles unlocks the next chapter, when that chapter's index is 9 or below and it has no
    /// record or a Locked one, and stores that index in chapterToUnlock. Finishing any earlier
    /// puzzle unlocks its successor under the same condition.
    /// </summary>
    private void UnlockNext() {
        // unlock next puzzle or chapter
        Chapter cur = chapterList[currentChapterIndex];
        int numPuzzles = Mathf.Min(16, cur.puzzleNames.Count);
        if (currentPuzzleIndex == numPuzzles - 1) {
            if (currentChapterIndex <= 8) {
                // finish chapter: unlock next Chapter
                int nextChapterIndex = currentChapterIndex + 1;
                string nextChapterName = GetChapterName(nextChapterIndex);
                ChapterData cd = GetChapterData(nextChapterName);
                if (cd == null || cd.state == ProgressState.Locked) {
                    Debug.Log("Unlock next chapter: " + nextChapterIndex);
                    this.SetChapterState(nextChapterName, ProgressState.Unsolved);
                    chapterToUnlock = nextChapterIndex;
                    Dictionary<string, string> param = new Dictionary<string, string>(1);
                    param.Add("Name", nextChapterName);
                    FlurryAgent.Instance.logEvent("Chapter Unlocked", param);
                }
            }
        } else if (currentPuzzleIndex < numPuzzles - 1) {
            // finish puzzle: unlock next puzzle
            int nextPuzzleIndex = currentPuzzleIndex + 1;
            // nextPuzzleIndex is at most numPuzzles-1 here; when the current puzzle isn't in the
            // chapter, currentPuzzleIndex is -1 and this targets puzzle 0.
            string nextPuzzleName = cur.puzzleNames[nextPuzzleIndex].name;
            PuzzleData pd = this.GetPuzzleData(nextPuzzleName);
            if (pd == null || pd.state == ProgressState.Locked) {
                this.SetPuzzleState(nextPuzzleName, ProgressState.Unsolved);
            }
        }
    }

    /// <summary>
    /// Stores the current puzzle's result and runs the unlock step. It then raises the chapter's
    /// state to the lowest state among its first 16 puzzles, but only when the new state is above
    /// the chapter's and every one of those puzzles is at least Solved.
    /// </summary>
    public void SetCurrentPuzzleState(ProgressState state) {
        PuzzleData pd = data.GetPuzzleData(null, true);
        pd.state = state;
        UnlockNext();

        // set chapter state to best puzzle state
        string chapterName = currentChapterName;
        if (chapterName != null) {
            ChapterData cd = data.GetChapterData(chapterName, true);
            // A result no higher than the chapter's own state leaves the chapter unchanged.
            // Example: puzzles at Mastered, Solved and Mastered give a bestState of Solved.
            if (cd.state < state) {
                ProgressState bestState = ProgressState.Mastered;
                Chapter cur = chapterList[currentChapterIndex];
                int numPuzzles = Mathf.Min(16, cur.puzzleNames.Count);
                for (int i = 0; i < numPuzzles; ++i) {
                    // GetPuzzleState creates missing records, so this loop can add Unsolved
                    // entries for puzzles that were never played.
                    ProgressState ps = GetPuzzleState(cur.puzzleNames[i].name);
                    if (ps < ProgressState.Solved)
                        return;  // no state change until all puzzles are solved
                    if (ps < bestState)
                        bestState = ps;
                }
                // Only the rise from Unsolved or below to a solved state sets chapterToComplete; a
                // later rise, such as Solved to Mastered, changes the state without the flag or
                // event.
                if (cd.state <= ProgressState.Unsolved && bestState >= ProgressState.Solved) {
                    chapterToComplete = currentChapterIndex;
                    Dictionary<string, string> param = new Dictionary<string, string>(1);
                    param.Add("Name", cd.name);
                    FlurryAgent.Instance.logEvent("Chapter Complete", param);
                }
                cd.state = bestState;
            }
        }
    }

    public bool GetPuzzleMoonPearl(string name = null) {
        PuzzleData pd = data.GetPuzzleData(name, true);
        return pd.moonPearl;
    }

    /// <summary>
    /// Same roll-up for moon pearls: the chapter gets its pearl once every one of its first 16
    /// puzzles has one, and this method only ever sets pearls to true.
    /// </summary>
    public void SetCurrentPuzzleMoonPearl() {
        PuzzleData pd = data.GetPuzzleData(null, true);
        pd.moonPearl = true;
        UnlockNext();

        string chapterName = currentChapterName;
        if (chapterName != null) {
            ChapterData cd = data.GetChapterData(chapterName, true);
            if (!cd.moonPearl) {
                Chapter cur = chapterList[currentChapterIndex];
                int numPuzzles = Mathf.Min(16, cur.puzzleNames.Count);
                for (int i = 0; i < numPuzzles; ++i) {
                    if (!GetPuzzleMoonPearl(cur.puzzleNames[i].name)) {
                        return;  // no moon pearl state until all puzzles have moon pearls
                    }
                }
                cd.moonPearl = true;
            }
        }
    }

    public float GetPuzzleBestTime(string name) {
        PuzzleData pd = data.GetPuzzleData(name, true);
        return pd.bestTime;
    }

    public void SetPuzzleBestTime(string name, float time) {
        PuzzleData pd = data.GetPuzzleData(name, true);
        pd.bestTime = time;
    }

    public int GetPuzzleLeastMoves(string name) {
        PuzzleData pd = data.GetPuzzleData(name, true);
        return pd.leastMoves;
    }

    public void SetPuzzleLeastMoves(string name, int moves) {
        PuzzleData pd = data.GetPuzzleData(name, true);
        pd.leastMoves = moves;
    }

    public int GetPuzzleFunRating(string name) {
        PuzzleData pd = data.GetPuzzleData(name, true);
        return pd.funRating;
    }

    public void SetPuzzleFunRating(string name, int fun) {
        PuzzleData pd = data.GetPuzzleData(name, true);
        pd.funRating = fun;
    }

    public int GetPuzzleDifficultyRating(string name) {
        PuzzleData pd = data.GetPuzzleData(name, true);
        return pd.difficultyRating;
    }

    public void SetPuzzleDifficultyRating(string name, int difficulty) {
        PuzzleData pd = data.GetPuzzleData(name, true);
        pd.difficultyRating = difficulty;
    }

    /// <summary>
    /// FileMode.Create replaces any existing file; write errors are only logged, and data in memory
    /// stays as it is.
    /// </summary>
    public void Save()
    {
        try
        {
            using (FileStream file = File.Open(Application.persistentDataPath + DataPath, FileMode.Create, FileAccess.Write))
            {
                BinaryFormatter bf = new BinaryFormatter();
                bf.Serialize(file, data);
            }
        }
        catch (Exception e)
        {
            Debug.Log(e.Message);
        }
    }

    /// <summary>
    /// A missing or unreadable file starts from a fresh GameData. The order matters: data must
    /// exist before LoadChapterList checks the stored position against the list, and
    /// UpdateChapterData needs both.
    /// </summary>
    private void Load()
    {
        string path = Application.persistentDataPath + DataPath;
        if (File.Exists(path))
        {
            try
            {
                using (FileStream file = File.OpenRead(path))
                {
                    BinaryFormatter bf = new BinaryFormatter();
                    data = (GameData)bf.Deserialize(file);
                }
            }
            catch (Exception e)
            {
                Debug.Log(e.Message);
                data = new GameData();
            }
        }
        else
        {
            data = new GameData();
        }
        LoadChapterList();
        UpdateChapterData();

        ChapterData ch1 = GetChapterData(this.GetChapterName(0));
        // Until the first chapter is at least Solved, the player goes directly to chapter 0's
        // first puzzle without the selector.
        if (ch1 == null || ch1.state < ProgressState.Solved) {
            // Load puzzle without chapter selection
            currentChapterIndex = 0;
            currentPuzzleName = this.GetPuzzleName(0, 0);
        }
    }

    /**
     * Update chapter and puzzle progress if it's inconsistent.
     * Saves the file if there are changes.
     */
    private void UpdateChapterData() {
        // Walks the chapters and their first 16 puzzles in order. unlock tracks whether the next
        // puzzle may get a record and carries across chapter boundaries, so each solved or pearled
        // puzzle opens the one after it.
        bool change = false;
        bool unlock = true;
        foreach (Chapter ch in chapterList) {
            unlock &= ch != chapterList[chapterList.Count - 1]; // the last (moon-pearl) chapter opens only with every pearl
            bool moonPearl = true;
            ProgressState bestState = ProgressState.Mastered;
            bool found = false;
            ChapterData cd = data.GetChapterData(ch.name, false);
            int numPuzzles = Mathf.Min(16, ch.puzzleNames.Count);
            for (int i = 0; i < numPuzzles; ++i) {
                // Creates an Unsolved record only while unlock holds. Example: chapter 0 with p0
                // Solved and p1 and p2 unrecorded. p0 keeps unlock true, p1 is created Unsolved
                // and turns unlock false, and p2 stays null. The chapter becomes Unsolved, and
                // later chapters with no records stay Locked without getting one.
                PuzzleData pd = data.GetPuzzleData(ch.puzzleNames[i].name, unlock);
                if (pd == null) {
                    moonPearl = false;
                    // Assigned rather than minimized: a gap sets Unsolved if the chapter has a
                    // record or an earlier puzzle had one, and Locked otherwise.
                    bestState = (found || cd != null) ? ProgressState.Unsolved : ProgressState.Locked;
                    unlock = false;
                } else {
                    found = true;
                    if (!pd.moonPearl) {
                        moonPearl = false;
                    }
                    if (pd.state < bestState) {
                        bestState = pd.state;
                    }
                    unlock = pd.state >= ProgressState.Solved || pd.moonPearl;
                }
            }
            // A puzzle stored as Locked does not lock a chapter that has puzzle records.
            if (found && bestState == ProgressState.Locked) {
                bestState = ProgressState.Unsolved;
            }
            // A chapter record is created only when the chapter is above Locked. A chapter with no
            // puzzles keeps Mastered and a pearl, because the loop never runs.
            cd = data.GetChapterData(ch.name, (bestState > ProgressState.Locked));
            if (cd != null) {
                if (cd.moonPearl != moonPearl) {
                    cd.moonPearl = moonPearl;
                    change = true;
                }
                if (cd.state != bestState) {
                    if (bestState == ProgressState.Unsolved)
                        Debug.Log("set state unsolved");
                    cd.state = bestState;
                    change = true;
                }
            }
        }
        // Saves only when a chapter's pearl or state changed; records that the lookups merely
        // create don't trigger a save.
        if (change)
            this.Save();
    }

}

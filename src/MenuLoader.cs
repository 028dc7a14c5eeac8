/*
 * Chooses the first menu on start. With chapter index -1, the moon pearl menu opens when
 * chapterToComplete is -2 or 10 or chapterToUnlock is 10, and the main menu opens otherwise. Any
 * other index opens the chapter menu over block colour (index - 1). Each branch sets the camera
 * background first and uses the full prefab at r2x or above, else the hand prefab; menu music then
 * starts.
 */
using UnityEngine;

public class MenuLoader : MonoBehaviour
{
	public ChapterMenuControl chapterMenuHandPrefab;
	public MainMenuControl mainMenuHandPrefab;
	public MoonPearlMenuControl moonPearlMenuHandPrefab;

	public ChapterMenuControl chapterMenuPrefab;
	public MainMenuControl mainMenuPrefab;
	public MoonPearlMenuControl moonPearlMenuPrefab;

	void Start()
	{
		GameControl gc = GameControl.instance;
		
		if (gc.currentChapterIndex == -1)
		{
			if (gc.chapterToComplete == -2 || gc.chapterToComplete == 10 || gc.chapterToUnlock == 10)
			{
				if (gc.chapterToComplete == -2)
				{
					// -2 is cleared to -1 here; the 10 values are left unchanged.
					gc.chapterToComplete = -1;	
				}
				
				camera.backgroundColor = MoonPearlMenuControl.BackgroundColor;
				
				// Relies on MenuResolution ordering, so every value at or above r2x picks the full
				// prefab.
				Instantiate(MetaCam.PreferredMenuResolution >= MenuResolution.r2x ? moonPearlMenuPrefab : moonPearlMenuHandPrefab);
			}
			else
			{
				camera.backgroundColor = MainMenuControl.BackgroundColor;
				
				Instantiate(MetaCam.PreferredMenuResolution >= MenuResolution.r2x ? mainMenuPrefab : mainMenuHandPrefab);
			}
		}
		else
		{
			camera.backgroundColor = Block.ColorForId((BlockColor)(gc.currentChapterIndex - 1));
			
			Instantiate(MetaCam.PreferredMenuResolution >= MenuResolution.r2x ? chapterMenuPrefab : chapterMenuHandPrefab);
		}
		
		Music.instance.PlayMenuMusic();
	}
}

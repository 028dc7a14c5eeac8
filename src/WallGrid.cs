using UnityEngine;

/**
 * The board's wall pieces on a grid with a one-cell border: wall cell (c, r) covers block cell
 * (c - 1, r - 1). Each wall's sprite is named by its eight neighbours, bottom-left, bottom,
 * bottom-right, left, right, top-left, top, top-right, '1' where that neighbour is open floor.
 */
public class WallGrid : MonoBehaviour {
	public static Color DarkenColor = new Color(0.6f, 0.6f, 0.6f);
	public static float DarkenDuration = 1f;
	public static float PerspHeight = 0.16f;

	public int colCount, rowCount;
	// Row-major (index r * colCount + c), null where there is floor.
	public GameObject[] walls;

	public bool isDarkening { get; private set; }

	public GameObject this[int c, int r] {
		get { return walls[r * colCount + c]; }
	}

	// Whether the block cell is a wall or off the board.
	public bool IsWallAt(Cell cell) {
		int c = cell.c + 1, r = cell.r + 1;
		return c < 0 || r < 0 || c >= colCount || r >= rowCount || this[c, r] != null;
	}

	// A puzzle's background for its chapter colour.
	public static Color BackgroundColorForId(BlockColor colorId) {
		return Color.Lerp(Block.ColorForId(colorId), Color.black, 0.5f);
	}

	// Turns the walls clockwise into landscape and back, like BlockGrid.SetOrientation, and
	// renames their sprites for their new neighbours.
	public void SetOrientation(ScreenOrientation orientation) {
		bool landscape = orientation == ScreenOrientation.LandscapeLeft;
		if (landscape == (colCount > rowCount)) {
			return;
		}
		GameObject[] turned = new GameObject[walls.Length];
		for (int c = 0; c < colCount; c++) {
			for (int r = 0; r < rowCount; r++) {
				turned[landscape ? (colCount - 1 - c) * rowCount + r : c * rowCount + rowCount - 1 - r] = this[c, r];
			}
		}
		walls = turned;
		int count = colCount;
		colCount = rowCount;
		rowCount = count;
		for (int c = 0; c < colCount; c++) {
			for (int r = 0; r < rowCount; r++) {
				GameObject wall = this[c, r];
				if (wall != null) {
					Vector3 pos = wall.transform.position;
					float y = (r - 1) * Block.Size.y;
					wall.transform.position = new Vector3((c - 1) * Block.Size.x, y, pos.z + y - pos.y);
					wall.GetComponent<SpriteRenderer>().sprite = MetaCam.instance.sprites.GetSpriteByName(SpriteName(c, r));
				}
			}
		}
	}

	string SpriteName(int c, int r) {
		string name = string.Empty;
		for (int dr = -1; dr <= 1; dr++) {
			for (int dc = -1; dc <= 1; dc++) {
				if (dc != 0 || dr != 0) {
					name += IsWallAt(new Cell(c + dc - 1, r + dr - 1)) ? "0" : "1";
				}
			}
		}
		return name;
	}

	// Intro: the walls fade in from the bottom up before the blocks appear.
	public void Show() {
		foreach (GameObject wall in walls) {
			if (wall != null) {
				SpriteRenderer sr = wall.GetComponent<SpriteRenderer>();
				float alpha = sr.color.a;
				sr.color = sr.color.ClearAlpha();
				LeanTween.alpha(wall, alpha, 0.4f).setDelay(0.5f + 0.05f * wall.transform.position.y);
			}
		}
	}

	// Solved: the walls dim to DarkenColor.
	public void Darken() {
		isDarkening = true;
		LeanTween.value(gameObject, OnUpdateColor, Color.white, DarkenColor, DarkenDuration).setOnComplete(OnCompleteDarken);
	}

	void OnUpdateColor(Color color) {
		foreach (GameObject wall in walls) {
			if (wall != null) {
				wall.GetComponent<SpriteRenderer>().color = color;
			}
		}
	}

	void OnCompleteDarken() {
		isDarkening = false;
	}
}

using UnityEngine;

public static class Util
{
	public static Color ClearAlpha(this Color color) {
		color.a = 0f;
		return color;
	}

	public static Color SetAlpha(this Color color, float alpha) {
		color.a = alpha;
		return color;
	}

	// Swap the renderer's sprite for the menu sprite of the same name at the current resolution.
	public static void SyncMenuSpriteRenderer(SpriteRenderer renderer) {
		Sprite sprite = MetaCam.instance.sprites.GetMenuSpriteByName(renderer.sprite.name);
		if (sprite != null) {
			renderer.sprite = sprite;
		}
	}

	// Direct child by name, or null.
	public static GameObject GetChildWithName(this GameObject parent, string name) {
		Transform trans = parent.transform;
		for (int i = 0; i < trans.childCount; i++) {
			Transform child = trans.GetChild(i);
			if (child.name == name) {
				return child.gameObject;
			}
		}
		return null;
	}

	// Grids are [column, row] with row 0 at the bottom.
	public static T[,] RotateClockwise<T>(this T[,] grid) {
		int w = grid.GetLength(0), h = grid.GetLength(1);
		T[,] turned = new T[h, w];
		for (int c = 0; c < w; c++) {
			for (int r = 0; r < h; r++) {
				turned[r, w - 1 - c] = grid[c, r];
			}
		}
		return turned;
	}

	public static T[,] RotateCounterClockwise<T>(this T[,] grid) {
		int w = grid.GetLength(0), h = grid.GetLength(1);
		T[,] turned = new T[h, w];
		for (int c = 0; c < w; c++) {
			for (int r = 0; r < h; r++) {
				turned[h - 1 - r, c] = grid[c, r];
			}
		}
		return turned;
	}

	// Bottom-left cell of a block after a turn between portrait and landscape. width is the
	// board's width in portrait cells, extent the block's rows (clockwise) or columns (counter)
	// after the turn.
	public static Cell RotateCellClockwise(Cell cell, int width, int extent) {
		return new Cell(cell.r, width - cell.c - extent);
	}

	public static Cell RotateCellCounterClockwise(Cell cell, int width, int extent) {
		return new Cell(width - cell.r - extent, cell.c);
	}

	// The 9-character shape string: index r * 3 + c, '1' where the grid is set.
	public static string GetShapeString(bool[,] grid) {
		char[] shape = "000000000".ToCharArray();
		for (int c = 0; c < grid.GetLength(0) && c < 3; c++) {
			for (int r = 0; r < grid.GetLength(1) && r < 3; r++) {
				if (grid[c, r]) {
					shape[r * 3 + c] = '1';
				}
			}
		}
		return new string(shape);
	}

	public static Vector3 FlipXY(Vector3 v) {
		return new Vector3(v.y, v.x, v.z);
	}
}

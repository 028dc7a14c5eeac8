// The game's own rules that puzzle play rests on: collision, linking, board turns and saves.
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using Xunit;

public class RulesTests : IDisposable
{
	static readonly Vector2 S = Block.Size;
	static readonly bool[,] One = { { true } };

	public void Dispose()
	{
		Player.Reset();
	}

	static Block Body(bool[,] grid, float x, float y)
	{
		Block b = new GameObject("b").AddComponent<Block>();
		b.blockCollider = new BlockCollider(grid) { block = b, transform = b.transform };
		b.Translate(new Vector3(x, y));
		return b;
	}

	static void Near(Vector3 want, Vector3 got)
	{
		Assert.True((want - got).magnitude < 1e-4f, $"want ({want.x}, {want.y}), got ({got.x}, {got.y})");
	}

	// A wall beside a block: its name has '1' on the side facing the block (the floor it borders).
	[Theory]
	[InlineData(0, 1, 1, 0.1f)]
	[InlineData(0, -1, 6, 0.02f)]
	[InlineData(1, 0, 3, 0.1f)]
	[InlineData(-1, 0, 4, 0.05f)]
	public void WallPushesBlockOutAndLocksMoveIntoItForFiveSteps(int dc, int dr, int side, float depth)
	{
		Vector3 dir = new Vector3(dc, dr);
		Block b = Body(One, dc * depth, dr * depth);
		BlockCollider wall = BlockCollider.WallCollider("00000000".Remove(side, 1).Insert(side, "1"));
		wall.Translate(new Vector2(dc * S.x, dr * S.y));
		b.blockCollider.StaticCollide(wall);
		Near(Vector3.zero, b.transform.position);
		Near(b.transform.position, new Vector3(b.blockCollider.bounds.x, b.blockCollider.bounds.y));
		Near(-dir, b.blockCollider.ConstrainVector(-dir));
		Near(new Vector3(dr, dc), b.blockCollider.ConstrainVector(new Vector3(dr, dc)));
		for (int i = 0; i < 5; i++)
		{
			Near(Vector3.zero, b.blockCollider.ConstrainVector(dir));
			b.blockCollider.StepLocks();
		}
		Near(dir, b.blockCollider.ConstrainVector(dir));
	}

	// Opposite corners meet (block's top-right on the wall's bottom-left, top-left on bottom-right): pushed off diagonally.
	[Theory]
	[InlineData(-1, "11010000")]
	[InlineData(1, "01101000")]
	public void WallCornerPushesBlockOffAlongTheDiagonal(int side, string wallName)
	{
		Vector3 start = new Vector3(side * (S.x - 0.2f), 0.2f - S.y);
		Block b = Body(One, start.x, start.y);
		b.blockCollider.StaticCollide(BlockCollider.WallCollider(wallName));
		Vector3 push = b.transform.position - start;
		Assert.True(push.x * side > 0.05f && push.y < -0.05f, $"push ({push.x}, {push.y})");
		Assert.Equal(Mathf.Abs(push.x), -push.y, 4);
	}

	// An L block's notch has faces too: a block sunk into it comes back out.
	[Theory]
	[InlineData(0f, -0.1f)]
	[InlineData(-0.1f, 0f)]
	public void BlockInLNotchIsPushedOutOfTheInnerFace(float dx, float dy)
	{
		bool[,] l = { { true, true }, { true, false } };
		Block b = Body(One, S.x + dx, S.y + dy);
		b.blockCollider.StaticCollide(new BlockCollider(l));
		Near(new Vector3(S.x, S.y), b.transform.position);
	}

	// Two moving blocks overlap by d: equals share it, the dragged one (priority 0) pushes what it carries,
	// and one held by a wall stops the other, which takes the wall's lock.
	[Theory]
	[InlineData(0, 0u, -0.5f, 0.5f)]
	[InlineData(1, 0u, 0f, 1f)]
	[InlineData(0, CollLock.Positive, -1f, 0f)]
	public void MovingBlocksShareOrPushOrStop(int otherPriority, uint otherLockX, float selfShare, float otherShare)
	{
		const float d = 0.1f;
		Block a = Body(One, 0, 0), b = Body(One, S.x - d, 0);
		b.blockCollider.priority = otherPriority;
		b.blockCollider.lockX = otherLockX;
		a.blockCollider.Collide(b.blockCollider);
		Near(new Vector3(selfShare * d, 0), a.transform.position);
		Near(new Vector3(S.x - d + otherShare * d, 0), b.transform.position);
		Assert.Equal(otherLockX != 0, a.blockCollider.ConstrainVector(new Vector3(1, 0)).x == 0);
	}

	static bool[,] Place(bool[,] piece, Cell at, int w, int h)
	{
		bool[,] board = new bool[w, h];
		for (int c = 0; c < piece.GetLength(0); c++)
			for (int r = 0; r < piece.GetLength(1); r++)
				board[at.c + c, at.r + r] = piece[c, r];
		return board;
	}

	static string Dump(bool[,] g)
	{
		return g.GetLength(0) + "x" + g.GetLength(1) + ":" + string.Concat(g.Cast<bool>().Select(x => x ? '1' : '0'));
	}

	// An L piece on the portrait board: turning the board clockwise puts it, turned, on the cell the cell turn
	// gives (extent: its rows after the turn); the counter turns undo both (extent: its columns after).
	[Fact]
	public void BoardTurnMovesBlockToItsTurnedCellAndBack()
	{
		bool[,] piece = { { true, true, true }, { true, false, false } };
		Cell at = new Cell(5, 2);
		bool[,] board = Place(piece, at, 8, 12), turned = piece.RotateClockwise();
		Cell cw = Util.RotateCellClockwise(at, 8, turned.GetLength(1));
		Assert.Equal(Dump(Place(turned, cw, 12, 8)), Dump(board.RotateClockwise()));
		Assert.Equal(Dump(board), Dump(board.RotateClockwise().RotateCounterClockwise()));
		Assert.Equal(at, Util.RotateCellCounterClockwise(cw, 8, piece.GetLength(0)));
	}

	static Block Named(string name)
	{
		return UnityEngine.Object.FindObjectsOfType<Block>().Single(b => b.name == name);
	}

	static TestGame Puzzle(string name)
	{
		TestGame g = new TestGame();
		GameControl.instance.currentChapterIndex = int.Parse(name.Split('-')[0]);
		GameControl.instance.currentPuzzleName = name;
		Application.LoadLevel(name);
		return g.Do("wait 5");
	}

	// 9-1: A and B blue, C and L forest, X a crate.
	[Fact]
	public void OnlySameColouredSideNeighboursLink()
	{
		using TestGame g = Puzzle("9-1");
		BlockGrid grid = new BlockGrid(ScreenOrientation.Portrait);
		foreach ((string n, int c, int r) in new[] { ("A", 0, 0), ("B", 1, 0), ("C", 2, 0), ("X", 0, 1), ("L", 3, 1) })
		{
			Named(n).SetPosition(new Vector3(c * S.x, r * S.y));
			grid.AddBlock(Named(n));
		}
		Assert.Equal(new[] { "A", "B" }, grid.LinkedBlocks(Named("A")).Select(b => b.name).OrderBy(x => x));
		Assert.Equal(new[] { "C" }, grid.LinkedBlocks(Named("C")).Select(b => b.name));
		Assert.Equal(1, Named("A").adjacentCount);
		Assert.Equal(0, Named("C").adjacentCount);
	}

	// 10-1: Q is two cells tall. Saved in landscape, restored in portrait, it is back on its portrait cell.
	[Fact]
	public void PuzzleStateSavedInLandscapeRestoresPortraitCell()
	{
		using TestGame g = Puzzle("10-1");
		Block q = Named("Q");
		Cell start = BlockGrid.ClosestCell(q.transform.position);
		q.Rotate(false);
		Assert.Equal(Util.RotateCellClockwise(start, 8, 1), BlockGrid.ClosestCell(q.transform.position));
		PuzzleState state = new PuzzleState(1);
		Assert.True(state.CacheBlockAt(0, q, ScreenOrientation.LandscapeLeft));
		state.Save("rules");
		Assert.Null(PuzzleState.Load("rules"));
		state.moveCount = 1;
		state.Save("rules");
		q.Rotate(true);
		q.SetPosition(Vector3.zero);
		PuzzleState.Load("rules").RepositionBlockAt(0, q, ScreenOrientation.Portrait);
		Assert.Equal(start, BlockGrid.ClosestCell(q.transform.position));
		Near(q.transform.position, new Vector3(q.blockCollider.bounds.x, q.blockCollider.bounds.y));
	}

	[Fact]
	public void GameDataKeepsProgressThroughSaveFormat()
	{
		GameData data = new GameData { currentChapter = 3, currentPuzzle = "3-1", chapterToComplete = 2, chapterToUnlock = 3, glyphTutorial = true };
		data.GetPuzzleData("3-1", true).leastMoves = 9;
		data.GetChapterData("Chapter 3", true).state = ProgressState.Solved;
		MemoryStream bytes = new MemoryStream();
		new BinaryFormatter().Serialize(bytes, data);
		bytes.Position = 0;
		GameData back = (GameData)new BinaryFormatter().Deserialize(bytes);
		Assert.Equal((3, "3-1", 2, 3, false, true), (back.currentChapter, back.currentPuzzle, back.chapterToComplete, back.chapterToUnlock, back.moonPearlTutorial, back.glyphTutorial));
		Assert.Equal(9, back.GetPuzzleData("3-1", false).leastMoves);
		Assert.Equal(ProgressState.Solved, back.GetChapterData("Chapter 3", false).state);
	}

	// Damaged progress and puzzle files: the player starts afresh in the first puzzle and the puzzle file is dropped.
	[Fact]
	public void DamagedSavesAreDroppedAndGameStartsAfresh()
	{
		string dir = Path.Combine(Path.GetTempPath(), "rules-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		File.WriteAllText(Path.Combine(dir, "data.dat"), "not a save");
		File.WriteAllText(Path.Combine(dir, "0-1.dat"), "not a save");
		using TestGame g = new TestGame(save: dir);
		g.Do("wait 5");
		Assert.Equal("0-1", Application.loadedLevelName);
		Assert.False(File.Exists(Path.Combine(dir, "0-1.dat")));
	}

	// 10-1: Q (two cells tall, column 6) dragged far up stops at the wall, then far left stops beside P.
	[Fact]
	public void DraggedBlockStopsAtWallAndAtBlock()
	{
		using TestGame g = Puzzle("10-1");
		g.Do("drag Q 4.68,12", "wait 1");
		Near(new Vector3(6 * S.x, 7 * S.y), Named("Q").transform.position);
		g.Do("drag Q -3,5.25", "wait 1");
		Near(new Vector3(4 * S.x, 7 * S.y), Named("Q").transform.position);
	}
}

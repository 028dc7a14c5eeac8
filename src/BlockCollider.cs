/*
 * Builds 2D collision shapes for blocks and pushes overlapping blocks apart. Each shape is a set
 * of axis-aligned edge strips plus round corners of radius Radius, with a bounding box used for a
 * quick reject. Shapes come from an eight-character neighbour string (WallCollider) or from a
 * boolean cell grid (Init), where corners are found per cell and edges are made by walking corner
 * to corner around the outline. Collide and StaticCollide resolve edge overlaps first and use
 * corners only when no edge touched. A two-entry per-axis lock array records blocked directions,
 * which ConstrainVector then strips from a movement vector.
 */
using UnityEngine;
using System.Collections.Generic;

public class BlockCollider {
	/// <summary>
	/// Radius is both the corner circle size and how far edge strips are shortened or extended at
	/// corners; Thickness is exactly twice it, so a wall strip is as deep as a corner is wide.
	/// </summary>
	public const float Radius	= 0.18f;
	public const float Thickness	= 0.36f;
	/// <summary>
	/// Margin passed to every bounds intersection test, so boxes that almost touch still go on to
	/// the edge and corner checks.
	/// </summary>
	public const float DetectPad	= 0.01f;

	/// <summary>
	/// Collide skips any pair where both colliders have tag 1.
	/// </summary>
	public int tag			= 0;
	/// <summary>
	/// In Collide, on an axis with no hard locks, the collider with the smaller priority number is
	/// not moved and the other takes the whole overlap; equal priorities split it in half.
	/// </summary>
	public int priority		= 0;

	public Edge[] edges		= null;
	public Corner[] corners		= null;
	public Box bounds;

	public Block block		= null;
	public Transform transform	= null;

	/// <summary>
	/// Index 0 holds the x-axis lock bits and index 1 the y-axis bits, matching the axis index used
	/// in Collide and ConstrainVector.
	/// </summary>
	uint[] _locks = new uint[] { 0, 0 };
	public uint[] locks {
		// Needs block to be set; when the block is entangled the master's array is returned, so
		// writes through lockX, lockY and StepLocks change the master's locks.
		get { return block.entangleId != Entangle.None ? block.entangleMaster.locks : _locks; }
	}
	public uint lockX { get { return locks[0]; } set { locks[0] = value; } }
	public uint lockY { get { return locks[1]; } set { locks[1] = value; } }

	/// <summary>
	/// Keeps only the bits in CollLock.AxisAll and shifts them two places up; any other bits are
	/// cleared.
	/// </summary>
	public void StepLocks() {
		locks[0] = (locks[0] & CollLock.AxisAll) << 2;
		locks[1] = (locks[1] & CollLock.AxisAll) << 2;
	}

	public BlockCollider() {}

	/// <summary>
	/// Copies edges, corners and bounds with zero offset; tag, priority, block and transform keep
	/// their defaults, and the copy gets its own lock array.
	/// </summary>
	public BlockCollider(BlockCollider collider) {
		edges = new Edge[collider.edges.Length];
		for (int i = 0; i < edges.Length; i++)
			edges[i] = new Edge(collider.edges[i], Vector2.zero);

		corners = new Corner[collider.corners.Length];
		for (int i = 0; i < corners.Length; i++)
			corners[i] = new Corner(collider.corners[i], Vector2.zero);

		bounds = collider.bounds;
	}

	public BlockCollider(bool[,] grid) {
		Init(grid);
	}

	/// <summary>
	/// Cells outside the grid read as empty, so neighbour checks on border cells need no range
	/// tests.
	/// </summary>
	public static bool Grid(bool[,] grid, int c, int r) {
		if (c < 0 || c >= grid.GetLength(0) || r < 0
				|| r >= grid.GetLength(1))
			return false;

		return grid[c, r];
	}

	/// <summary>
	/// Reads characters 0 to 7 of s, so s must have at least eight; '1' marks a set flag.
	/// Characters 1, 3, 4 and 6 each add a bottom, left, right or top strip. Example: "11010000"
	/// gives a bottom and a left strip, each cut by Radius at their shared end, plus an LB corner
	/// at (Radius, Radius).
	/// </summary>
	public static BlockCollider WallCollider(string s) {
		BlockCollider coll		= new BlockCollider();

		List<Edge> edgeList	= new List<Edge>();
		List<Corner> cornerList	= new List<Corner>();

		coll.bounds		= new Box(0, 0, Block.Size.x, Block.Size.y);

		if (s[1] == '1') {
			Box bounds	= new Box(0, 0, Block.Size.x, Thickness);

			// A strip is shortened only where the corner circle in the block below will also be
			// created, so strip and circle meet without overlapping.
			if (s[3] == '1' && s[0] == '1')
				bounds.l	+= Radius;
			if (s[4] == '1' && s[2] == '1')
				bounds.r	-= Radius;

			Edge edge	= new Edge(bounds, Direction.Down);
			edgeList.Add(edge);
		}
		if (s[3] == '1') {
			Box bounds	= new Box(0, 0, Thickness, Block.Size.y);

			if (s[0] == '1' && s[1] == '1')
				bounds.b	+= Radius;
			if (s[5] == '1' && s[6] == '1')
				bounds.t	-= Radius;

			Edge edge	= new Edge(bounds, Direction.Left);
			edgeList.Add(edge);
		}
		if (s[4] == '1') {
			Box bounds	= new Box(
					Block.Size.x - Thickness,
					0,
					Thickness,
					Block.Size.y);

			if (s[1] == '1' && s[2] == '1')
				bounds.b	+= Radius;
			if (s[6] == '1' && s[7] == '1')
				bounds.t	-= Radius;

			Edge edge	= new Edge(bounds, Direction.Right);
			edgeList.Add(edge);
		}
		if (s[6] == '1') {
			Box bounds	= new Box(0, Block.Size.y - Thickness,
					Block.Size.x, Thickness);

			if (s[3] == '1' && s[5] == '1')
				bounds.l	+= Radius;
			if (s[4] == '1' && s[7] == '1')
				bounds.r	-= Radius;

			Edge edge	= new Edge(bounds, Direction.Up);
			edgeList.Add(edge);
		}
		// A corner needs both strips that meet there and the diagonal flag as well.
		if (s[0] == '1' && s[1] == '1' && s[3] == '1') {
			Corner corner	= new Corner(
					new Vector2(Radius, Radius),
					Radius,
					CornerId.LB);
			cornerList.Add(corner);
		}
		if (s[2] == '1' && s[1] == '1' && s[4] == '1') {
			Corner corner	= new Corner(
					new Vector2(Block.Size.x - Radius, Radius),
					Radius,
					CornerId.RB);
			cornerList.Add(corner);
		}
		if (s[5] == '1' && s[6] == '1' && s[3] == '1') {
			Corner corner	= new Corner(
					new Vector2(Radius, Block.Size.y - Radius),
					Radius,
					CornerId.LT);
			cornerList.Add(corner);
		}
		if (s[7] == '1' && s[6] == '1' && s[4] == '1') {
			Corner corner	= new Corner(
					new Vector2(Block.Size.x - Radius,
						Block.Size.y - Radius),
					Radius,
					CornerId.RT);
			cornerList.Add(corner);
		}

		coll.edges	= edgeList.ToArray();
		coll.corners	= cornerList.ToArray();

		return coll;
	}

	/// <summary>
	/// Fills corners first, then walks them to build edges. If no start corner is found it returns
	/// early, leaving edges unset.
	/// </summary>
	void Init(bool[,] grid) {
		int gridc		= grid.GetLength(0);
		int gridr		= grid.GetLength(1);

		bounds			= new Box(0, 0,
				Block.Size.x * gridc,
				Block.Size.y * gridr);
		List<Corner> cornerList	= new List<Corner>();

		// There is at least one corner between each grid block.
		Corner[,] cornerGrid	= new Corner[2 * gridc, 2 * gridr];

		// Set corners.
		for (int gr = 0; gr < gridr; gr++)
			for (int gc = 0; gc < gridc; gc++)
				for (int i = (int)CornerId.LB;
						i < (int)CornerId.InLB; i++) {
					CornerId cornerId	= CornerIdAt(
							grid, gc, gr,
							(CornerId)i);

					// This function gives us the corner
					// indexes, but for our actual grid.
					// Remember that we can have more than
					// one corners per grid block.
					int cornerCol, cornerRow;
					GetCornerGridIndexes(gc, gr,
							(CornerId)i,
							out cornerCol,
							out cornerRow);

					if (cornerId != CornerId.None) {
						Corner c	= new Corner(
								CornerCenterAt(
									gc, gr,
									(CornerId)i),
								Radius,
								cornerId);

						// Inner corners go only into cornerGrid, so they shape the edge walk but
						// take no part in corner collisions.
						if ((int)cornerId < (int)CornerId.InLB)
							cornerList.Add(c);

						cornerGrid[cornerCol,
							cornerRow]	= c;
					}
				}

		corners			= cornerList.ToArray();

		// Find LB corner.
		Corner startCorner	= null;
		int startCornerCol	= 0;
		int startCornerRow	= 0;

		// Only row 0 of cornerGrid is searched, so the shape must have an LB corner among its
		// bottom cells.
		for (int cornerCol = 0;
				cornerCol < cornerGrid.GetLength(0); cornerCol++) {
			Corner c	= cornerGrid[cornerCol, 0];
			if (c == null || c.cornerId != CornerId.LB)
				continue;

			startCornerCol	= cornerCol;
			startCornerRow	= 0;
			startCorner	= c;

			break;
		}

		if (startCorner == null) {
			Debug.Log("Could not find LB corner in first row. "
					+ "There was probably a mistake in the "
					+ "shape string. ");

			// Prints the lower-left 3 by 3 cells; Grid returns false for cells past the grid.
			Debug.Log(string.Empty
					+ Grid(grid, 0, 0) + Grid(grid, 1, 0) + Grid(grid, 2, 0)
					+ Grid(grid, 0, 1) + Grid(grid, 1, 1) + Grid(grid, 2, 1)
					+ Grid(grid, 0, 2) + Grid(grid, 1, 2) + Grid(grid, 2, 2));

			return;
		}

		// The walk runs counterclockwise. For a one-cell grid: LB slot (0,0) goes right to RB
		// (1,0), up to RT (1,1), left to LT (0,1), down back to LB, giving four edges.
		Corner cornerCur	= startCorner;
		Corner cornerNext	= null;

		List<Edge> edgeList	= new List<Edge>();

		int edgeCyclingAlarm	= 0;

		do {
			// Edge direction stuff.
			int edgeAxis	= 0;
			/* By default, we are going from 0 to grid.count in the
			 * edge path indexes, so a square cycle. But if this is
			 * the left (or inner) edge, we are cycling backwards. 
			 * Must follow correct direction to get Edges sizings
			 * right.
			 */
			int edgeDir	= 1;

			// Corner ids that match no case (LB and InRB among them) keep the defaults: along a
			// row, rightwards.
			switch (cornerCur.cornerId) {
			case CornerId.LT:
				edgeAxis	= 1;
				edgeDir		= -1;
				break;
			case CornerId.RB:
				edgeAxis	= 1;
				break;
			case CornerId.RT:
				edgeDir		= -1;
				break;
			case CornerId.InLB:
				edgeAxis	= 1;
				edgeDir		= -1;
				break;
			case CornerId.InLT:
				edgeDir		= -1;
				break;
			case CornerId.InRT:
				edgeAxis	= 1;
				edgeDir		= 1;
				break;
			}

			// Find next corner.
			int i		= (edgeAxis == 0)
				? startCornerCol + edgeDir : startCornerRow + edgeDir;

			while (i < cornerGrid.GetLength(edgeAxis)) {
				cornerNext	= (edgeAxis == 0)
					? cornerGrid[i, startCornerRow]
					: cornerGrid[startCornerCol, i];

				if (cornerNext != null) {
					if (edgeAxis == 0)
						startCornerCol	= i;
					else // 1
						startCornerRow	= i;

					break;
				}

				i	+= edgeDir;
			}

			if (cornerNext == null) {
				Debug.Log("Could not find the next corner. "
						+ "Something is wrong. ");
				break;
			}

			Direction dir	= Direction.Down;
			Box bounds	= new Box(0, 0, 0, 0);

			// The edge box spans between the facing sides of the two corner boxes, and on one side
			// reaches Radius past a corner box; dir records which side of the shape the edge
			// faces.
			if (edgeAxis == 0) {
				if (edgeDir == 1) {
					bounds.l	= cornerCur.box.r;
					bounds.b	= cornerCur.box.b;
					bounds.r	= cornerNext.box.l;
					bounds.t	= cornerNext.box.t
						+ BlockCollider.Radius;
				} else { // -1
					dir		= Direction.Up;
					bounds.l	= cornerNext.box.r;
					bounds.b	= cornerNext.box.b
						- BlockCollider.Radius;
					bounds.r	= cornerCur.box.l;
					bounds.t	= cornerCur.box.t;
				}
			} else { // 1
				if (edgeDir == 1) {
					dir		= Direction.Right;
					bounds.l	= cornerCur.box.l
						- BlockCollider.Radius;
					bounds.b	= cornerCur.box.t;
					bounds.r	= cornerNext.box.r;
					bounds.t	= cornerNext.box.b;
				} else { // -1
					dir		= Direction.Left;
					bounds.l	= cornerNext.box.l;
					bounds.b	= cornerNext.box.t;
					bounds.r	= cornerCur.box.r
						+ BlockCollider.Radius;
					bounds.t	= cornerCur.box.b;
				}
			}

			Edge e	= new Edge(bounds, dir);
			edgeList.Add(e);

			cornerCur		= cornerNext;
			cornerNext		= null;

			edgeCyclingAlarm++;
		} while (cornerCur != startCorner);

		edges			= edgeList.ToArray();
	}

	/// <summary>
	/// Each cell owns a 2 by 2 block of slots, so corners of neighbouring cells never share one.
	/// Example: cell (1,0) with RT gives slot (3,1). Inner ids are looked up with the queried id,
	/// so they use that position's slot.
	/// </summary>
	static void GetCornerGridIndexes(
			int c, int r, CornerId corner, out int sc, out int sr) {
		/* There's always a corner between each grid block. The corners
		 * are indexed like so:
		 *
		 *	5	3
		 *	+	+	.
		 *	2|	   1|
		 *	+	+	.
		 *	0|	   4|
		 *	+	6	7
		 *	.	.	.
		 *
		 * I'm doing this to make the logic simplier. This method
		 * allows us to get the actual Corner[,] index from base grid
		 * indexes.
		 */
		switch (corner) {
		case CornerId.LT:
			sc	= 2*c;
			sr	= 2*r + 1;
			break;
		case CornerId.RB:
			sc	= 2*c + 1;
			sr	= 2*r;
			break;
		case CornerId.RT:
			sc	= 2*c + 1;
			sr	= 2*r + 1;
			break;
		default:
			sc	= 2*c;
			sr	= 2*r;
			break;
		}
	}

	/// <summary>
	/// Centres sit Radius inside the cell's corner. Example: cell (1,0), LB gives (Block.Size.x +
	/// 0.18, 0.18).
	/// </summary>
	Vector2 CornerCenterAt(int c, int r, CornerId corner) {
		switch (corner) {
		case CornerId.LT:
			return new Vector2(
					Block.Size.x * c + Radius,
					Block.Size.y * (r+1) - Radius);
		case CornerId.RB:
			return new Vector2(
					Block.Size.x * (c+1) - Radius,
					Block.Size.y * r + Radius);
		case CornerId.RT:
			return new Vector2(
					Block.Size.x * (c+1) - Radius,
					Block.Size.y * (r+1) - Radius);
		default: // CornerId.LB
			return new Vector2(
					Block.Size.x * c + Radius,
					Block.Size.y * r + Radius);
		}
	}

	/// <summary>
	/// An outer corner needs both side neighbours next to that corner to be empty. An inner corner
	/// needs both filled and the diagonal empty. Any other case, or an empty cell, gives None.
	/// </summary>
	public static CornerId CornerIdAt(
			bool[,] grid, int c, int r, CornerId corner) {
		if (!Grid(grid, c, r))
			return CornerId.None;

		if (corner == CornerId.LB
				&& !Grid(grid, c-1, r)
				&& !Grid(grid, c, r-1))
			return CornerId.LB;

		if (corner == CornerId.LT
				&& !Grid(grid, c-1, r)
				&& !Grid(grid, c, r+1))
			return CornerId.LT;

		if (corner == CornerId.RB
				&& !Grid(grid, c+1, r)
				&& !Grid(grid, c, r-1))
			return CornerId.RB;

		if (corner == CornerId.RT
				&& !Grid(grid, c+1, r)
				&& !Grid(grid, c, r+1))
			return CornerId.RT;

		if (corner == CornerId.LB
				&& Grid(grid, c-1, r)
				&& Grid(grid, c, r-1)
				&& !Grid(grid, c-1, r-1))
			return CornerId.InLB;

		if (corner == CornerId.LT
				&& Grid(grid, c-1, r)
				&& Grid(grid, c, r+1)
				&& !Grid(grid, c-1, r+1))
			return CornerId.InLT;

		if (corner == CornerId.RB
				&& Grid(grid, c+1, r)
				&& Grid(grid, c, r-1)
				&& !Grid(grid, c+1, r-1))
			return CornerId.InRB;

		if (corner == CornerId.RT
				&& Grid(grid, c+1, r)
				&& Grid(grid, c, r+1)
				&& !Grid(grid, c+1, r+1))
			return CornerId.InRT;

		return CornerId.None;
	}

	/// <summary>
	/// Only the x and y of bounds change; its size stays the same.
	/// </summary>
	public void Translate(Vector2 translate) {
		foreach (Edge e in edges)
			e.Translate(translate);
		foreach (Corner c in corners)
			c.Translate(translate);

		bounds.x	+= translate.x;
		bounds.y	+= translate.y;
	}

	/// <summary>
	/// Only this collider's block moves. Each edge hit pushes it by the overlap and adds the other
	/// edge's axis lock bits on that edge's axis. Corners are tried only if no edge hit, and the
	/// first corner hit ends the call.
	/// </summary>
	public void StaticCollide(BlockCollider other) {
		if (!bounds.Intersects(other.bounds, DetectPad))
			return;

		Vector2 overlap		= Vector2.zero;

		bool absoluteEdge	= true;
		for (int i = 0; i < edges.Length; i++) {
			Edge selfEdge	= edges[i];
			for (int j = 0; j < other.edges.Length; j++) {
				Edge otherEdge	= other.edges[j];

				if (selfEdge.Intersects(otherEdge, out overlap)) {
					this.block.Translate(overlap);

					int axis	= (int)otherEdge.axis;
					locks[axis]	|= otherEdge.collLock
						& CollLock.Axis;

					absoluteEdge	= false;
				}
			}
		}

		if (!absoluteEdge)
			return;

		for (int i = 0; i < corners.Length; i++) {
			Corner selfCorner	= corners[i];
			for (int j = 0; j < other.corners.Length; j++) {
				Corner otherCorner	= other.corners[j];

				if (selfCorner.Intersects(otherCorner,
							out overlap)) {
					this.block.Translate(overlap);

					return;
				}
			}
		}
	}

	/// <summary>
	/// Maps the sign of one component to the lock group for that direction; zero gives None.
	/// </summary>
	static uint GetCollLock(Vector2 overlap, int axis) {
		float o		= overlap[axis];

		// E.g. If overlap.x > 0, we don't want to lock x + / -.
		if (o > 0)
			return CollLock.PositiveAll;
		else if (o < 0)
			return CollLock.NegativeAll;

		return CollLock.None;
	}

	/// <summary>
	/// Example: locks[0] holding a bit from PositiveAll and v = (2, -1, 5) gives (0, -1, 0).
	/// </summary>
	public Vector3 ConstrainVector(Vector3 v) {
		v.z	= 0;

		if ((locks[0] & GetCollLock(v, 0)) != 0)
			v[0]	= 0f;
		if ((locks[1] & GetCollLock(v, 1)) != 0)
			v[1]	= 0f;

		return v;
	}

	/// <summary>
	/// Both blocks are moved, this one by the overlap and the other by its negation, each scaled
	/// per axis by the lock and priority rules below.
	/// </summary>
	public void Collide(BlockCollider other) {
		if (transform == other.transform || (tag == 1 && other.tag == 1)
				|| !bounds.Intersects(other.bounds, DetectPad))
			return;

		Vector2 overlap	= Vector2.zero;
		bool absoluteEdge	= true;

		for (int i = 0; i < edges.Length; i++) {
			Edge selfEdge	= edges[i];

			for (int j = 0; j < other.edges.Length; j++) {
				Edge otherEdge	= other.edges[j];

				if (selfEdge.Intersects(otherEdge, out overlap)) {
					int axis	= (int)otherEdge.axis;

					Vector3 overlap3	=
						(Vector3)overlap;
					Vector3 overlapOther	= -overlap3;

					/* Sizing is based on which locks are on.
					 * Say lock is 1, u is 0 so we cancel our
					 * end. Say u is 1, lock is 0 so we cancel
					 * other's end. If both are
					 * 0 then we cancel both (0.5). If both
					 * are 1 then we cancel neither; structure
					 * fails. Hence the strange "1 - lock"
					 * considering we're OR-ing anyway.
					 */
					uint s	= 0;

					// When the masked lock is a single bit 1 or 2, this collider's set lock lands
					// on bit 0 of s and the other's on bit 1, giving cases 0 to 3.
					uint l	= selfEdge.collLock & CollLock.Axis;
					s	|= ((locks[axis] & l)
							>> (int)(l - 1));

					uint oL	= otherEdge.collLock & CollLock.Axis;
					s	|= ((other.locks[axis] & oL)
							<< (int)(2 - oL));

					switch (s) {
					case 0:	// No locks are on.
						/* Can't lock where locks
						 * are already on.
						 */
						uint sLock	= locks[axis]
							& CollLock.AxisSoftAll
							& selfEdge.collLock;
						bool self	= sLock != 0;

						uint oLock	= other.locks[axis]
							& CollLock.AxisSoftAll
							& otherEdge.collLock;
						bool otherOn	= oLock != 0;

						// A soft lock already on one side is handed across instead of moving that
						// side, but only when the receiver's priority is not 0.
						if (self && other.priority != 0) {
							/* We're locked on,
							 * pass it to other.
							 */
							overlap3[axis]
								= 0f;
							other.locks[axis]
								|= sLock;
						} else if (otherOn && priority != 0){
							/* Otherwise, same
							 * but reversed.
							 */
							overlapOther[axis]
								= 0f;
							locks[axis]
								|= oLock;
						} else if (priority
								< other.priority) {
							/* Priority high,
							 * other must move.
							 */
							overlap3[axis]	= 0f;

							// So I'm now resting
							// on other's
							// surfaces. I
							// inherit their
							// edge locks only
							// on their layers
							// 0.
							if (priority == 0)
								other.locks[axis]
								|= selfEdge.collLock
								& CollLock.AxisSoft;
						} else if (other.priority
								< priority) {
							/* Priority high,
							 * self must move.
							 */
							overlapOther[axis]
								= 0f;

							if (other.priority == 0)
								locks[axis]
								|= otherEdge.collLock
								& CollLock.AxisSoft;
						} else {
							/* Halved sizing. */
							overlap3[axis]
								*= 0.5f;
							overlapOther[axis]
								*= 0.5f;
						}
						break;
					// Zeroing our share leaves the other block to take the full overlap on this
					// axis.
					case 1:	// Only ours is on.
						overlap3[axis]	= 0f;

						/* But we apply our constraint to
						 * their movement.
						 */
						other.locks[axis]
							|= locks[axis]
							& selfEdge.collLock
							& CollLock.AxisHardAll;

						break;
					case 2: // Only theirs is on.
						overlapOther[axis]	= 0f;

						/* So we apply same constraint,
						 * to ours.
						 */
						locks[axis]
							|= other.locks[axis]
							& otherEdge.collLock
							& CollLock.AxisHardAll;
						break;
					// Neither block can move on this axis, so hard locks are swapped and this pair
					// is skipped without any translation.
					case 3:	// They're both on.
						/* Can't constrain what's already
						 * locked. */
						locks[axis]
							|= other.locks[axis]
							& otherEdge.collLock
							& CollLock.AxisHardAll;
							
						other.locks[axis]
							|= locks[axis]
							& selfEdge.collLock
							& CollLock.AxisHardAll;
						absoluteEdge	= false;
						continue;
					}

					// The overlap is applied at once, so later edge pairs in this loop test
					// positions that have already moved.
					this.block.Translate(overlap3);
					other.block.Translate(overlapOther);

					absoluteEdge		= false;
				}
			}
		}

		if (!absoluteEdge)
			return;

		/* No absolute edge collisions at all, so we don't wanna mess
		 * with the corner-changed velocity.
		 */

		for (int i = 0; i < corners.Length; i++) {
			Corner selfCorner	= corners[i];

			for (int j = 0; j < other.corners.Length; j++) {
				Corner otherCorner	= other.corners[j];

				if (selfCorner.Intersects(otherCorner,
						out overlap)) {
					Vector3 overlap3	=
						(Vector3)overlap;
					Vector3 overlapOther	= -overlap3;

					// Each axis is judged on its own, with the lock direction taken from the sign
					// of each side's overlap component.
					for (int a = 0; a < 2; a++) {
						uint s	= 0;

						uint l	= GetCollLock(overlap3, a);
						l	&= CollLock.Axis;
						s	|= ((locks[a] & l)
								>> (int)(l - 1));

						uint oL	= GetCollLock(overlapOther, a);
						oL	&= CollLock.Axis;
						s	|= ((other.locks[a] & oL)
								<< (int)(2 - oL));

						switch (s) {
						case 0:	// No locks are on.
							if (priority
									< other.priority) {
								// Priority high,
								// other must move.
								overlap3[a]
									= 0f;
							} else if (other.priority
									< priority) {
								// Priority high,
								// self must move.
								overlapOther[a]
									= 0f;
							} else {
								overlap3[a]
									*= 0.5f;
								overlapOther[a]
									*= 0.5f;
							}
							break;
						case 1:	// Only ours is on.
							overlap3[a]	= 0f;
							break;
						case 2: // Only theirs is on.
							overlapOther[a]	= 0f;
							break;
						case 3:	// They're both on.
							// Both sides locked on an axis leaves the corner hit unresolved, and
							// neither block moves.
							return;
						}
					}

					// Only the first intersecting corner pair is resolved per call.
					this.block.Translate(overlap3);
					other.block.Translate(overlapOther);

					return;
				}
			}
		}
	}
}

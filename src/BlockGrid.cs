/*
 * Keeps a column-and-row occupancy grid of multi-cell blocks, plus two grids that index each
 * shared cell edge for link sprites and sticky goo, and updates block relationships as blocks are
 * placed and removed. AddBlock writes a block into the grid, updates neighbour adjacency and hypno
 * counts, and queues it. CommitAdds then works through the queue: it sleeps, wakes or hypnotizes
 * blocks, builds link sprites through LinkBlock and goo through AttachBlock, and plays each sound
 * at most once per batch. RemoveBlock undoes this, handing goo to neighbours and fading links. The
 * Static helpers and CheckHypnos re-evaluate blocks already in place.
 */
using UnityEngine;
using System.Collections.Generic;

public class BlockGrid {
	
	/// <summary>
	/// Set to 8x12 in portrait and 12x8 otherwise; SetOrientation swaps them.
	/// </summary>
	public int colCount, rowCount;
	
	private Block[,] _grid;
	/// <summary>
	/// Third index: 0 for edges whose normal runs along rows (bottom/top), 1 for edges whose normal
	/// runs along columns (left/right). EffectGridCell maps both sides of a shared edge to the same
	/// slot.
	/// </summary>
	private BlockLink[,,] _linkGrid;
	/// <summary>
	/// One list per colour id, indexed by (int)colorId, so LinkColor and UnlinkColor can fade every
	/// link of one colour.
	/// </summary>
	private List<BlockLink>[] _linkLists;
	/// <summary>
	/// Indexed like _linkGrid; a slot holds one goo of a pair, and the other is reached through
	/// goalGoo.
	/// </summary>
	private StickyGoo[,,] _gooGrid;
	/// <summary>
	/// Queue filled by AddBlock and drained by CommitAdds.
	/// </summary>
	private List<Block> addedBlocks = new List<Block>();
	/// <summary>
	/// CheckHypnos walks the neighbours of each block in this list.
	/// </summary>
	public List<Block> hypnoBlocks = new List<Block>();
	
	
	public BlockGrid(ScreenOrientation orientation) {
		if (orientation == ScreenOrientation.Portrait) {
			colCount = 8;
			rowCount = 12;
		} else {
			colCount = 12;
			rowCount = 8;
		}
		
		_grid = new Block[colCount, rowCount];
		_linkGrid = new BlockLink[colCount, rowCount, 2];
		_gooGrid = new StickyGoo[colCount, rowCount, 2];
		_linkLists = new List<BlockLink>[10];
		for (int i = 0; i < _linkLists.Length; i++) {
			_linkLists[i] = new List<BlockLink>();
		}
	}
	
	
	/// <summary>
	/// Unlike BlockAt, this indexer does no bounds check.
	/// </summary>
	public Block this[int i, int j] {
		
		get {
			return _grid[i, j];
		}
	}
	
	/// <summary>
	/// The block's origin cell comes from its rounded position, and each local cell where block[c,
	/// r] is true is written with the block, or with null when add is false. Example: a 2x1 block
	/// at world (2*Size.x, 3*Size.y) fills (2,3) and (3,3). Out-of-range cells are not checked and
	/// throw.
	/// </summary>
	public Cell Set(Block block, bool add) {
		Cell cell = ClosestCell((Vector2)block.transform.position);
		Block addBlock = add ? block : null;
		
		for (int c = 0; c < block.colCount; c++) {
			for (int r = 0; r < block.rowCount; r++) {
				if (block[c, r]) _grid[cell.c + c, cell.r + r] = addBlock;
			}
		}
		
		return cell;
	}
	
	public bool IsValidCell(Cell cell) {
		return cell.c >= 0 && cell.c < colCount && cell.r >= 0 && cell.r < rowCount;
	}
	
	/// <summary>
	/// Maps an edge to its shared slot: a -1 normal moves to the neighbour's cell, and a +1 normal
	/// stays. Example: the edge between columns 4 and 5 is (4, r) from the left block (normal c=+1)
	/// and also (4, r) from the right block (5 + -1).
	/// </summary>
	public Cell EffectGridCell(Cell cell, Cell edgeNorm) {
		if (edgeNorm.c == -1 || edgeNorm.r == -1) cell += edgeNorm;
		return cell;
	}
	
	public Block BlockAt(Cell cell) {
		if (IsValidCell(cell)) return _grid[cell.c, cell.r];
		return null;
	}
	
	public Block BlockAt(int c, int r) {
		if (c >= 0 && c < colCount && r >= 0 && r < rowCount) return _grid[c, r];
		return null;
	}
	
	/// <summary>
	/// Floors the position, so any point inside a cell hits that cell. ClosestCell rounds instead,
	/// for block origins. Example: x = 1.6 cells gives column 1 here and 2 in ClosestCell.
	/// </summary>
	public Block BlockAt(Vector2 pos) {
		return BlockAt(Mathf.FloorToInt(pos.x / Block.Size.x), Mathf.FloorToInt(pos.y / Block.Size.y));
	}
	
	/// <summary>
	/// Returns the offset of the cell within the block that occupies it, or (-1,-1) when the cell
	/// is empty. The cell must be in range.
	/// </summary>
	public Cell LocalCellAt(Cell cell) {
		Block block = _grid[cell.c, cell.r];
		if (block != null) {
			Cell blockCell = ClosestCell((Vector2)block.transform.position);
			return new Cell(cell.c - blockCell.c, cell.r - blockCell.r);
		}
		
		return new Cell(-1, -1);
	}
	
	public Cell LocalCellAt(int c, int r) {
		Block block = _grid[c, r];
		if (block != null) {
			Cell blockCell = ClosestCell((Vector2)block.transform.position);
			return new Cell(c - blockCell.c, r - blockCell.r);
		}
		
		return new Cell(-1, -1);
	}
	
	public static Cell ClosestCell(Vector2 pos) {
		return new Cell(Mathf.RoundToInt(pos.x / Block.Size.x), Mathf.RoundToInt(pos.y / Block.Size.y));
	}
	
	public static Cell CellAt(Vector2 pos) {
		return new Cell(Mathf.FloorToInt(pos.x / Block.Size.x), Mathf.FloorToInt(pos.y / Block.Size.y));
	}
	
	/// <summary>
	/// Returns the world point at the middle of the cell side that faces normal. Example: normal
	/// (1,0) gives ((c+1)*Size.x, (r+0.5)*Size.y). The final else covers normal r=+1, and also a
	/// zero normal.
	/// </summary>
	public static Vector3 Midpoint(Cell cell, Cell normal) {
		Vector3 off = Vector3.zero;
		
		if (normal.c == -1) off = new Vector3(0, Block.Size.y * 0.5f);
		else if (normal.c == 1) off = new Vector3(Block.Size.x, Block.Size.y * 0.5f);
		else if (normal.r == -1) off = new Vector3(Block.Size.x * 0.5f, 0);
		else off = new Vector3(Block.Size.x * 0.5f, Block.Size.y);
		
		return new Vector3(cell.c * Block.Size.x, cell.r * Block.Size.y) + off;
	}
	
	/// <summary>
	/// Each edge's neighbour lies at origin + edge.cell + edge.normal. The Contains check removes
	/// duplicates, because a multi-cell neighbour can touch several edges.
	/// </summary>
	public List<Block> AdjacentLinkableBlocks(Block block) {
		List<Block> adjacentLinkable = new List<Block>();
		Cell cell = ClosestCell((Vector2)block.transform.position);
		foreach (BlockEdge edge in block.edges) {
			Block adjacent = BlockAt(cell + edge.cell + edge.normal);
			if (adjacent != null && adjacent.colorId == block.colorId && adjacent.isLinkable && !adjacentLinkable.Contains(adjacent))
				adjacentLinkable.Add(adjacent);
		}
		return adjacentLinkable;
	}
	
	/// <summary>
	/// Depth-first flood fill; the linked list doubles as the visited set, and recursion depth
	/// grows with the size of the group.
	/// </summary>
	private void GetAdjacentLinkableBlocks(Block block, List<Block> linked) {
		List<Block> adjacentLinkable = AdjacentLinkableBlocks(block);
		foreach (Block adjacent in adjacentLinkable) {
			if (!linked.Contains(adjacent)) {
				linked.Add(adjacent);
				GetAdjacentLinkableBlocks(adjacent, linked);
			}
		}
	}
	
	/// <summary>
	/// Returns an empty list when the starting block is not linkable; otherwise the block comes
	/// first.
	/// </summary>
	public List<Block> LinkedBlocks(Block block) {
		List<Block> linked = new List<Block>();
		if (block.isLinkable) {
			linked.Add(block);
			GetAdjacentLinkableBlocks(block, linked);
		}
		return linked;
	}
	
	/// <summary>
	/// Acts only for Portrait or LandscapeLeft when the current dimensions disagree with them. It
	/// then swaps colCount and rowCount and resets every grid through ClearGrids.
	/// </summary>
	public void SetOrientation(ScreenOrientation orientation) {
		bool transposed = false;
		
		if (orientation == ScreenOrientation.Portrait && colCount > rowCount) {
			transposed = true;
			_grid = Util.RotateCounterClockwise<Block>(_grid);
		}
		if (orientation == ScreenOrientation.LandscapeLeft && rowCount > colCount) {
			transposed = true;
			_grid = Util.RotateClockwise<Block>(_grid);
		}
		
		if (transposed) {
			int tmp = colCount;
			colCount = rowCount;
			rowCount = tmp;
			
			ClearGrids();
		}
	}
	
	/// <summary>
	/// Destroys both goo objects and both goo sprites for every goo slot. It cancels each link's
	/// tweens, then hands the link to the BlockLink pool, and finally allocates empty grids sized
	/// to the current counts.
	/// </summary>
	public void ClearGrids() {
		_grid = new Block[colCount, rowCount];
		
		foreach (StickyGoo goo in _gooGrid) {
			if (goo != null) {
				if (goo.gooTrans != null)
					GameObject.Destroy(goo.gooTrans.gameObject);
				if (goo.goalGoo.gooTrans != null)
					GameObject.Destroy(goo.goalGoo.gooTrans.gameObject);
				GameObject.Destroy(goo.goalGoo.gameObject);
				GameObject.Destroy(goo.gameObject);
			}
		}
		_gooGrid = new StickyGoo[colCount, rowCount, 2];
		
		_linkGrid = new BlockLink[colCount, rowCount, 2];
		for (int i = 0; i < _linkLists.Length; i++) {
			foreach (BlockLink link in _linkLists[i]) {
				LeanTween.cancel(link.gameObject);
				BlockLink.CacheBlockLink(link);
			}
			_linkLists[i] = new List<BlockLink>();
		}
	}
	
	/// <summary>
	/// Crates get no neighbour bookkeeping. Otherwise checks run in order: a new hypno block raises
	/// each coloured neighbour's hypnoCount; a hypno neighbour raises this block's count; otherwise
	/// same non-None colours record each other as adjacent. Visual effects wait for CommitAdds.
	/// </summary>
	public void AddBlock(Block block) {
		Cell cell = Set(block, true);
		if (block.typeId != BlockType.Crate) {
			foreach (BlockEdge edge in block.edges) {
				Block adjacent = BlockAt(cell + edge.cell + edge.normal);
				if (adjacent != null) {
					if (block.typeId == BlockType.Hypno && adjacent.colorId != BlockColor.None) {
						adjacent.hypnoCount ++;
					} else if (adjacent.typeId == BlockType.Hypno && block.colorId != BlockColor.None) {
						block.hypnoCount ++;
					} else if (block.colorId == adjacent.colorId && block.colorId != BlockColor.None) {
						block.AddAdjacentBlock(adjacent);
						adjacent.AddAdjacentBlock(block);
					}
				}
			}
		}
		
		addedBlocks.Add(block);
	}
	
	/// <summary>
	/// The four flags gather events across the whole batch, so each sound plays at most once
	/// however many blocks triggered it.
	/// </summary>
	public void CommitAdds(bool animated) {
		bool sleeping = false, unsleeping = false, sticking = false, trancing = false;
		PuzzleController pc = PuzzleController.instance;
		
		foreach (Block block in addedBlocks) {
			// Each coloured neighbour of a new hypno block is unlinked. It is hypnotized if
			// something nearby can wake it; otherwise it sleeps and loses its goo and goo slots.
			if (block.typeId == BlockType.Hypno) {
				block.ShowHypnoWave();
				
				List<BlockEdge> stickyEdges = new List<BlockEdge>();
				Cell cell = ClosestCell((Vector2)block.transform.position);
				foreach (BlockEdge edge in block.edges) {
					Block adjacent = BlockAt(cell + edge.cell + edge.normal);
					if (adjacent != null && adjacent.colorId != BlockColor.None) {
						if (adjacent.hasAdjacentThatCanWake) {
							adjacent.Hypnotize();
							trancing = true;
							if (adjacent.isSticky) stickyEdges.Add(edge);
						} else {
							adjacent.Sleep();
							adjacent.DetachGoos();
							DetachBlockStatic(adjacent);
							sleeping = true;
						}
						UnlinkBlockStatic(adjacent);
					}
				}
				// Sticky edges here come only from hypnotized sticky neighbours; sleeping ones
				// were detached above.
				if (AttachBlock(block, cell, stickyEdges, animated)) sticking = true;
			} else {
				// A block next to a hypno block is unlinked first. If nothing can wake it, it
				// sleeps and the continue skips linking and CheckColor for it.
				if (block.hypnoCount > 0) {
					UnlinkBlockStatic(block);
					if (block.hasAdjacentThatCanWake) {
						block.Hypnotize();
						trancing = true;
					} else {
						block.Sleep();
						block.DetachGoos();
						sleeping = true;
						continue;
					}
				} else if (block.hypnoCount == 0 && block.isSleeping && block.hasAdjacentThatCanWake) {
					block.Wake();
					unsleeping = true;
					continue;
				}
				
				if (!block.isSleeping) {
					Cell cell = ClosestCell((Vector2)block.transform.position);
					List<BlockEdge> linkEdges = new List<BlockEdge>();
					List<BlockEdge> stickyEdges = new List<BlockEdge>();
					
					foreach (BlockEdge edge in block.edges) {
						Block adjacent = BlockAt(cell + edge.cell + edge.normal);
						if (adjacent != null) {
							// Same-colour neighbours become link candidates only while both are
							// awake and unhypnotized. A sleeping one is woken if no hypno touches
							// it, or else hypnotized and given goo.
							if (!block.isHypnoed && block.colorId == adjacent.colorId && block.colorId != BlockColor.None) {
								if (adjacent.isSleeping) {
									if (adjacent.hypnoCount == 0) {
										adjacent.Wake();
										unsleeping = true;
									} else if (adjacent.Hypnotize()) {
										trancing = true;
										if (AttachBlockStatic(adjacent, animated)) sticking = true;
									}
								} else if (!adjacent.isHypnoed) linkEdges.Add(edge);
							}
							// Goo edges do not depend on colour; one sticky side is enough.
							if (block.isSticky || adjacent.isSticky) stickyEdges.Add(edge);
						}
					}
					
					if (AttachBlock(block, cell, stickyEdges, animated)) sticking = true;
					if (!block.isHypnoed) LinkBlock(block, cell, linkEdges, animated);
				}
			}
			
			if (block.colorId != BlockColor.None) pc.CheckColor(block, animated);
		}
		
		if (animated) {
			if (sleeping) AudioSource.PlayClipAtPoint(pc.sleepSound, Vector3.zero);
			if (unsleeping) AudioSource.PlayClipAtPoint(pc.awakeSound, Vector3.zero);
			if (sticking) AudioSource.PlayClipAtPoint(pc.stickyStuckSound, Vector3.zero);
			if (trancing) AudioSource.PlayClipAtPoint(pc.tranceSound, Vector3.zero);
		}
		
		// The queue is emptied before the controller is notified.
		addedBlocks.Clear();
		
		pc.BlockGridDidCommitAdds();
	}
	
	/// <summary>
	/// Each linkEdges entry becomes at most one link sprite. Runs of consecutive edges that face
	/// the same neighbour merge into one longer sprite. This method removes merged entries from the
	/// caller's list.
	/// </summary>
	private void LinkBlock(Block block, Cell cell, List<BlockEdge> linkEdges, bool animated) {
		for (int i = 0; i < linkEdges.Count; i++) {
			BlockEdge edge = linkEdges[i];
			Cell edgeCell = cell + edge.cell;
			Cell gridCell = EffectGridCell(edgeCell, edge.normal);
			// 0 for top/bottom edges and 1 for left/right edges, matching the third index of
			// _linkGrid.
			int vert = edge.normal.r != 0 ? 0 : 1;
			
			// Skips edges whose shared slot falls outside the grid.
			if (!IsValidCell(gridCell)) {
				continue;
			}
			
			Vector3 pos = Midpoint(edgeCell, edge.normal);
			// z -1 draws links in front, and PerspHeight lifts them onto the block tops.
			pos.z = -1;
			pos.y += Block.PerspHeight;
			int ext = 0;
			
			Block adjacent = BlockAt(edgeCell + edge.normal);
			// Each further edge (via next) that faces the same neighbour is consumed, and the
			// sprite moves half a cell along the edge. Example: a two-cell edge gives ext 1 and a
			// position centred across both cells.
			for (BlockEdge nextEdge = edge.next; nextEdge != null && linkEdges.Contains(nextEdge) && adjacent == BlockAt(cell + nextEdge.cell + nextEdge.normal); nextEdge = nextEdge.next) {
				linkEdges.Remove(nextEdge);
				if (vert == 1) pos.y += Block.Size.y * 0.5f;
				else pos.x += Block.Size.x * 0.5f;
				ext ++;
			}
			
			// The neighbour may already have made this link from its own side, so the slot is
			// filled only once.
			if (_linkGrid[gridCell.c, gridCell.r, vert] != null) continue;
			
			// type picks the prefab family in BlockLink.UnusedBlockLink (0 plain, 1 flip, 2
			// train), and sprite picks the prefab within it; the small y shifts align each sprite.
			int type = 0, sprite = -1;
			bool flipA = block.typeId == BlockType.Flip;
			bool flipB = adjacent.typeId == BlockType.Flip;
			bool trainA = block.typeId == BlockType.Train && !((TrainBlock)block).isHead;
			bool trainB = adjacent.typeId == BlockType.Train && !((TrainBlock)adjacent).isHead;
			Color color = Color.white;
			
			if (flipA && flipB) {
				type = 1;
				if (vert == 0) sprite = 4;
				else {
					sprite = 5;
					pos.y -= 0.075f;
				}
				color = Block.ColorForId(block.colorId);
			} else if (flipA || flipB) {
				type = 1;
				if (flipA && edge.normal.c == -1 || flipB && edge.normal.c == 1) {
					sprite = 0;
					pos.y -= 0.075f;
				} else if (flipA && edge.normal.c == 1 || flipB && edge.normal.c == -1) {
					sprite = 2;
					pos.y -= 0.075f;
				} else if (flipA && edge.normal.r == -1 || flipB && edge.normal.r == 1) {
					sprite = 1;
					pos.y += 0.01f;
				} else if (flipA && edge.normal.r == 1 || flipB && edge.normal.r == -1) {
					sprite = 3;
					pos.y -= 0.02f;
				}
				color = Block.ColorForId(block.colorId);
			} else if (trainA && edge.normal.r == 1 || trainB && edge.normal.r == -1) {
				type = 2;
				sprite = 0;
				pos.y += 0.01f;
			} else if (trainA || trainB) {
				if (vert == 1) {
					type = 2;
					sprite = 1;
					pos.y -= 0.08f;
				}
			}
			// Plain sprite index is vert*3 + ext, so top/bottom edges use 0..2 and left/right
			// edges use 3..5. Example: a left/right edge merged once gives 4.
			if (sprite == -1) {
				sprite = vert * 3 + ext;
				if (vert == 0) pos.y += 0.01f;
				else pos.y -= 0.08f;
			}
			
			BlockLink link = BlockLink.UnusedBlockLink(type, sprite, pos);
			// Animated links fade in from transparent to 0.25. Otherwise they show full alpha if
			// the block is already linked, or the dim 0.25 that UnlinkColor also uses.
			if (animated) {
				color.a = 0;
				link.spriteRenderer.color = color;
				link.Fade(0.25f, LeanTweenType.easeOutElastic);
			} else {
				color.a = block.isLinked ? 1f : 0.25f;
				link.spriteRenderer.color = color;
			}
			_linkGrid[gridCell.c, gridCell.r, vert] = link;
			_linkLists[(int)block.colorId].Add(link);
		}
	}
	
	public void LinkColor(BlockColor colorId) {
		foreach (BlockLink link in _linkLists[(int)colorId]) {
			link.Fade(1f, LeanTweenType.linear);
		}
	}
	
	/// <summary>
	/// Collects sticky edges for a block already in place, ignoring neighbours that are still
	/// snapping, and reuses AttachBlock.
	/// </summary>
	public bool AttachBlockStatic(Block block, bool animated) {
		Cell cell = ClosestCell((Vector2)block.transform.position);
		
		List<BlockEdge> stickyEdges = new List<BlockEdge>();
		foreach (BlockEdge edge in block.edges) {
			Block adjacent = BlockAt(cell + edge.cell + edge.normal);
			if (adjacent != null && !adjacent.isSnapping) {
				if (adjacent.isSticky || block.isSticky) stickyEdges.Add(edge);
			}
		}
		
		return AttachBlock(block, cell, stickyEdges, animated);
	}
	
	/// <summary>
	/// For each sticky edge, an existing goo pair is reused when its goal edge matches and its
	/// length covers the merged edges; otherwise it is broken and a new pair is made. Returns true
	/// only when a new pair was created.
	/// </summary>
	private bool AttachBlock(Block block, Cell cell, List<BlockEdge> stickyEdges, bool animated) {
		bool stuck = false;
		
		for (int i = 0; i < stickyEdges.Count; i++) {
			BlockEdge edge = stickyEdges[i];
			Cell edgeCell = cell + edge.cell;
			Cell gridCell = EffectGridCell(edgeCell, edge.normal);
			
			if (!IsValidCell(gridCell)) continue;
			
			int vert = edge.normal.r != 0 ? 0 : 1;
			
			Cell adjCell = edgeCell + edge.normal;
			Block adjacent = BlockAt(adjCell);
			// The neighbour's edge facing back: its local cell, with the normal reversed.
			BlockEdge adjEdge = adjacent.GetEdge(LocalCellAt(adjCell), -edge.normal);
			
			StickyGoo gooA = _gooGrid[gridCell.c, gridCell.r, vert];
			BlockEdge validEdge = null;
			
			// With an empty slot, goo carried on this block's edge must lead to the neighbour's
			// edge, and goo carried on the neighbour's edge must lead back to this edge.
			if (gooA == null) {
				gooA = block.RemoveGooWithEdge(edge);
				validEdge = adjEdge;
				if (gooA == null) {
					gooA = adjacent.RemoveGooWithEdge(adjEdge);
					validEdge = edge;
				}
			}
			
			int ext = 0;
			
			// Merges consecutive edges facing the same neighbour, as LinkBlock does, but only when
			// both blocks are attachable.
			if (adjacent.isAttachable && block.isAttachable) {
				for (BlockEdge next = edge.next; next != null && stickyEdges.Contains(next) && adjacent == BlockAt(cell + next.cell + next.normal); next = next.next) {
					stickyEdges.Remove(next);
					ext ++;
				}
			}
			
			if (gooA != null) {
				if (validEdge != null && gooA.goalGoo.stickyEdge != validEdge) {
					gooA.Break();
					gooA = null;
				} else if (adjacent.isAttachable && block.isAttachable) {
					// Example: a goo of length 2 with ext 1 matches, so it is kept and stops
					// stretching; with ext 0 it is broken and rebuilt at the shorter length.
					if (ext + 1 == gooA.length) {
						gooA.DeactivateStretch();
						_gooGrid[gridCell.c, gridCell.r, vert] = gooA;
					} else {
						if (_gooGrid[gridCell.c, gridCell.r, vert] == gooA) _gooGrid[gridCell.c, gridCell.r, vert] = null;
						gooA.Break();
						gooA = null;
					}
				} else {
					// When either block is not attachable the goo is broken, and because gooA
					// stays set no new pair is created.
					gooA.Break();
				}
			}
			
			if (gooA == null && adjacent.isAttachable && block.isAttachable) {
				stuck = true;
				
				Vector3 pos = Midpoint(edgeCell, edge.normal);
				pos.z = 8;
				
				if (ext > 0) {
					if (vert == 1) pos.y += Block.Size.y * 0.5f * ext;
					else pos.x += Block.Size.x * 0.5f * ext;
				}
				
				Color color = Color.white;
				// Two sticky blocks blend their colours 50/50; otherwise the goo takes the sticky
				// block's colour.
				if (block.isSticky && adjacent.isSticky) color = Color.Lerp(Block.ColorForId(block.colorId), Block.ColorForId(adjacent.colorId), 0.5f);
				else color = Block.ColorForId((adjacent.isSticky ? adjacent : block).colorId);
				
				// Each half is parented to one block and points to the other through goalGoo; the
				// grid stores the half on the neighbour.
				gooA = CreateGoo(adjacent, adjEdge, pos, ext, vert, block.isSticky, color, animated);
				StickyGoo gooB = gooA.goalGoo = CreateGoo(block, edge, pos, ext, vert, adjacent.isSticky, color, animated);
				gooB.goalGoo = gooA;
				_gooGrid[gridCell.c, gridCell.r, vert] = gooA;
			}
		}
		
		return stuck;
	}
	
	/// <summary>
	/// The prefab is chosen by ext, and the overlay length is ext+1. The overlay normal is zero
	/// when only this block is sticky. The sprite is reparented to the block's sprite, set 0.74
	/// (flip) or 0.03 in front of it, and bottom edges are pushed back by edge.cell.r rows.
	/// </summary>
	private StickyGoo CreateGoo(Block block, BlockEdge edge, Vector3 pos, int ext, int vert, bool otherIsSticky, Color color, bool animated) {
		StickyGoo goo = (StickyGoo)Object.Instantiate(PuzzleController.instance.gooPrefab[ext], pos, Quaternion.identity);
		goo.SetOverlay(block.isSticky && !otherIsSticky ? Cell.zero : edge.normal, ext + 1);
		
		if (goo.gooSprite != null) {
			Transform trans = goo.gooSprite.transform;
			trans.parent = block.spriteTransform;
			Vector3 sprPos = trans.position;
			sprPos.z = block.spriteTransform.position.z - (block.typeId == BlockType.Flip ? 0.74f : 0.03f);
			if (edge.normal.r == -1) sprPos.z += edge.cell.r * Block.Size.y;
			trans.position = sprPos;
		}
		
		// Top/bottom edges (vert 0) rotate the goo 90 degrees.
		if (vert == 0) goo.transform.localRotation = Quaternion.Euler(0, 0, 90);
		
		goo.stickyEdge = edge;
		goo.vertical = vert;
		goo.SetColor(color);
		goo.transform.parent = block.transform;
		Vector3 localPos = goo.transform.localPosition;
		// Moves the goo 0.07 against the edge normal, into its own block.
		if (edge.normal.r == 0) localPos.x += -0.07f * edge.normal.c;
		else localPos.y += -0.07f * edge.normal.r;
		goo.transform.localPosition = localPos;
		
		if (animated) goo.Grow();
		
		return goo;
	}
	
	/// <summary>
	/// A direct hit on a grabable block wins. Otherwise a probe box half a block wide around the
	/// point, stretched down by PerspHeight, scores each overlapping grabable block once through
	/// HitArea. The highest positive score wins; ties keep the first found, scanning rows upward.
	/// Returns null if nothing scores.
	/// </summary>
	public Block GrabableBlockAt(Vector2 world) {
		Block block = BlockAt(world);
		if (block != null && block.isGrabable) return block;
		
		block = null;
		Box hitBounds = new Box(world.x - Block.Size.x * 0.25f, world.y - Block.Size.x * 0.25f - Block.PerspHeight, Block.Size.x * 0.5f, Block.Size.y * 0.5f + Block.PerspHeight);
		List<Block> tested = new List<Block>();
		float bestScore = 0;
		
		int minCol = Mathf.FloorToInt(hitBounds.x / Block.Size.x);
		int minRow = Mathf.FloorToInt(hitBounds.y / Block.Size.y);
		int maxCol = Mathf.FloorToInt(hitBounds.r / Block.Size.x);
		int maxRow = Mathf.FloorToInt(hitBounds.t / Block.Size.y);
		for (int r = minRow; r <= maxRow; r ++) {
			for (int c = minCol; c <= maxCol; c ++) {
				Block adjacent = BlockAt(c, r);
				if (adjacent != null && adjacent.isGrabable && !tested.Contains(adjacent)) {
					tested.Add(adjacent);
					float score = adjacent.HitArea(hitBounds);
					if (score > bestScore) {
						bestScore = score;
						block = adjacent;
					}
				}
			}
		}
		
		return block;
	}
	
	/// <summary>
	/// Clears the block's cells, then reverses AddBlock edge by edge. Attachable neighbours are
	/// recorded to move with the block. Goo in each slot passes to the neighbour and starts
	/// stretching, and links on every edge fade out. Finally the block leaves hypnosis and its
	/// colour's links dim.
	/// </summary>
	public void RemoveBlock(Block block) {
		Cell cell = Set(block, false);
		
		foreach (BlockEdge edge in block.edges) {
			Cell edgeCell = cell + edge.cell;
			
			Block adjacent = BlockAt(edgeCell + edge.normal);
			int vert = edge.normal.r != 0 ? 0 : 1;
			if (adjacent != null) {
				if (block.CanAttach(adjacent)) {
					// Keeps the neighbour's offset from the block so it can follow the block while
					// it moves.
					adjacent.moveOffset = adjacent.masterTransform.localPosition - block.masterTransform.localPosition;
					adjacent.attachGoal = block;
					block.attachedBlocks.Add(adjacent);
				}
				
				if (adjacent.typeId == BlockType.Hypno && block.colorId != BlockColor.None) block.hypnoCount --;
				else if (block.typeId == BlockType.Hypno && adjacent.colorId != BlockColor.None) adjacent.hypnoCount --;
				else if (adjacent.colorId == block.colorId && block.colorId != BlockColor.None) {
					adjacent.RemoveAdjacentBlock(block);
					block.RemoveAdjacentBlock(adjacent);
				}
				
				Cell gridCell = EffectGridCell(edgeCell, edge.normal);
				if (IsValidCell(gridCell)) {
					StickyGoo goo = _gooGrid[gridCell.c, gridCell.r, vert];
					if (goo != null) {
						// The neighbour stores whichever half sits on one of its own edges.
						if (System.Array.IndexOf(adjacent.edges, goo.stickyEdge) > -1) adjacent.goos.Add(goo);
						else adjacent.goos.Add(goo.goalGoo);
						goo.holdingBlock = adjacent;
						goo.goalGoo.holdingBlock = adjacent;
						// The argument is true unless this neighbour was just attached to the
						// removed block.
						goo.ActivateStretch(adjacent.attachGoal != block);
						_gooGrid[gridCell.c, gridCell.r, vert] = null;
					}
				}
			}
			
			// Links are cleared for every edge, including those with no neighbour.
			Cell linkGridCell = EffectGridCell(edgeCell, edge.normal);
			if (IsValidCell(linkGridCell)) {
				BlockLink link = _linkGrid[linkGridCell.c, linkGridCell.r, vert];
				if (link != null) {
					link.FadeOut();
					_linkGrid[linkGridCell.c, linkGridCell.r, vert] = null;
					_linkLists[(int)block.colorId].Remove(link);
				}
			}
		}
		
		if (block.colorId != BlockColor.None) {
			if (block.isHypnoed) {
				block.Unhypnotize();
				AudioSource.PlayClipAtPoint(PuzzleController.instance.awakeSound, Vector3.zero);
			}
			UnlinkColor(block.colorId);
		}
	}
	
	/// <summary>
	/// Removes the links on every edge without touching goo, dims the rest of the colour, and tells
	/// the controller.
	/// </summary>
	public void UnlinkBlockStatic(Block block) {
		if (block.colorId == BlockColor.None) return;
		
		Cell cell = ClosestCell((Vector2)block.transform.position);
		foreach (BlockEdge edge in block.edges) {
			Cell edgeCell = cell + edge.cell;
			Cell gridCell = EffectGridCell(edgeCell, edge.normal);
			if (!IsValidCell(gridCell)) continue;
			
			int vert = edge.normal.r != 0 ? 0 : 1;
			BlockLink link = _linkGrid[gridCell.c, gridCell.r, vert];
			if (link != null) {
				link.FadeOut();
				_linkGrid[gridCell.c, gridCell.r, vert] = null;
				_linkLists[(int)block.colorId].Remove(link);
			}
		}
		UnlinkColor(block.colorId);
		PuzzleController.instance.UnlinkBlock(block);
	}
	
	public void UnlinkColor(BlockColor colorId) {
		foreach (BlockLink link in _linkLists[(int)colorId]) {
			link.Fade(0.25f, LeanTweenType.linear);
		}
	}
	
	/// <summary>
	/// Breaks goo in every edge slot of the block and leaves links alone.
	/// </summary>
	public void DetachBlockStatic(Block block) {
		Cell cell = ClosestCell((Vector2)block.transform.position);
		
		foreach (BlockEdge edge in block.edges) {
			Cell edgeCell = cell + edge.cell;
			Cell norm = edge.normal;
			Cell gridCell = EffectGridCell(edgeCell, norm);
			if (!IsValidCell(gridCell)) continue;
			
			int vert = edge.normal.r != 0 ? 0 : 1;
			StickyGoo goo = _gooGrid[gridCell.c, gridCell.r, vert];
			if (goo != null) {
				goo.Break();
				_gooGrid[gridCell.c, gridCell.r, vert] = null;
			}
		}
	}
	
	/// <summary>
	/// Re-checks each hypno block's settled, coloured neighbours. Those no longer counted by any
	/// hypno are released; those with nothing to wake them sleep and lose goo. The sleep and awake
	/// sounds play once each at most.
	/// </summary>
	public void CheckHypnos() {
		bool sleeping = false, unsleeping = false;
		foreach (Block block in hypnoBlocks) {
			
			Cell cell = ClosestCell((Vector2)block.transform.position);
			foreach (BlockEdge edge in block.edges) {
				Cell edgeCell = cell + edge.cell;
				Block adjacent = BlockAt(edgeCell + edge.normal);
				if (adjacent != null && !adjacent.isSnapping && adjacent.colorId != BlockColor.None) {
					if (adjacent.hypnoCount == 0 && adjacent.isHypnoed) {
						adjacent.Unhypnotize();
						unsleeping = true;
					} else if (!adjacent.isSleeping && !adjacent.hasAdjacentThatCanWake) {
						adjacent.Sleep();
						DetachBlockStatic(adjacent);
						sleeping = true;
					}
				}
			}
		}
		if (sleeping) AudioSource.PlayClipAtPoint(PuzzleController.instance.sleepSound, Vector3.zero);
		if (unsleeping) AudioSource.PlayClipAtPoint(PuzzleController.instance.awakeSound, Vector3.zero);
	}
}

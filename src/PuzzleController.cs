/*
 * Runs one puzzle scene. Touch and mouse events become grabs, drags and drops of blocks. A grab
 * moves the colliders of a block and of everything attached, entangled or chained to it from the
 * static list to the dynamic list. FixedUpdate then moves the dynamic colliders against the static
 * ones and against each other until each block snaps; CompleteSnap makes the collider static again
 * and calls the grid's CommitAdds, which calls back into BlockGridDidCommitAdds. That callback
 * checks colour links and floor glyph coverage, plays the solve or mastery fanfare, saves progress
 * and takes the undo snapshot. Start builds all of this, Show keeps input off until the intro
 * animation ends, and orientation changes wait until no block is moving before they rotate cells
 * and rebuild colliders.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PuzzleController : MonoBehaviour
{
    // Constants ///////////////////////////////////////////////////////////////

    public static int PhysicsIterations = 8;

    /// <summary>
    /// Camera local positions that UpdateOrientation assigns on a rotation. At startup, Start
    /// instead swaps the x and y of the scene camera's existing position when the screen is
    /// landscape.
    /// </summary>
    private static Vector3 PortraitCamPos = new Vector3(2.88f, 4.24f, -10);
    private static Vector3 LandscapeCamPos = new Vector3(4.32f, 2.83f, -10);

    /// <summary>
    /// Applied to the solved fireflies when mastery first happens, and again when OnCompleteShow
    /// restores a saved mastered state.
    /// </summary>
    private static float MasteredEmissionRate = 4.0f;
    private static int MasteredMaxParticles = 24;

    // Public Properites ///////////////////////////////////////////////////////

    private static PuzzleController _instance = null;

    /// <summary>
    /// Backing field for the interactive property. Grab returns at once while it is false.
    /// </summary>
    private bool _interactive;

    // Private Members /////////////////////////////////////////////////////////

    private List<Block> dragBlocks;
    /// <summary>
    /// Number of coloured or flip blocks whose Snap has started in DropHelper but whose
    /// CompleteSnap has not run yet. BlockGridDidCommitAdds checks for a solve only when this is
    /// zero, so the increment and decrement conditions must stay identical.
    /// </summary>
    private int snapCount;
    /// <summary>
    /// True while the intro runs, and set early in Start on some handhelds. ShouldRotate refuses
    /// rotation while it is true.
    /// </summary>
    private bool showing;

    // State Memebers
    public bool previousSolve;
    /// <summary>
    /// Set by CheckPuzzle when every coloured block is linked. UnlinkBlock and Undo clear it, and
    /// CheckGlyphs grants mastery only while it is true.
    /// </summary>
    public bool allColorsLinked;
    /// <summary>
    /// True once mastery has been loaded or saved. It keeps floor and block glyphs in the faded
    /// mastered look even before menuBar.mastered is restored.
    /// </summary>
    private bool previousMaster;
    /// <summary>
    /// Incremented on every finger or mouse release of a held block, whether or not the block ended
    /// up in a new cell.
    /// </summary>
    public int moveCount;
    /// <summary>
    /// Accumulated in Update only while interactive.
    /// </summary>
    public float playTime;
    /// <summary>
    /// state is the latest settled snapshot and undoState the one before it. Only one step of undo
    /// exists, because UpdateState keeps just these two.
    /// </summary>
    public PuzzleState state;
    public PuzzleState undoState;

    // Block Mangement Members
    private List<BlockCollider> staticColliders;
    private List<BlockCollider> dynamicColliders;
    /// <summary>
    /// Cell occupancy used for hit tests, colour linking, glyph coverage and the hypno checks.
    /// </summary>
    public BlockGrid grid;
    public WallGrid wallGrid;
    /// <summary>
    /// The order of this array defines the index under which PuzzleState caches and restores each
    /// block, in Start, UpdateState and Undo alike.
    /// </summary>
    private Block[] allBlocks;
    /// <summary>
    /// One list per colour, indexed by (int)colorId, with 10 slots. A slot stays null until the
    /// first block of that colour appears. Flip blocks move between lists when their colour
    /// changes.
    /// </summary>
    private List<Block>[] blockLists;
    private TrainJoint[] trainJoints;

    // Glyphs and Pearl Members
    private Glyph[] blockGlyphs;
    private Glyph[] floorGlyphs;
    public TextAsset glyphText;
    /// <summary>
    /// Starts at a cell outside the board, so that a grab on the board does not match it when the
    /// scene has no pearl.
    /// </summary>
    private Cell pearlCell = new Cell(-100, -100);
    private MoonPearl moonPearl;

    // Shadow Mask
    private Texture2D shadowMask;
    private Shader shadowShader;
    private Camera shadowCamera;

    // Prefabs and their Containers ////////////////////////////////////////////

    public StickyGoo[] gooPrefab;
    public BlockLink[] linkPrefabs;
    public BlockLink[] flipLinkPrefabs;
    public BlockLink[] trainLinkPrefabs;
    public ParticleSystem[] stickyPlopPrefabs;

    // Prefab Containers

    private ParticleSystem solvedFireflies;
    public ParticleSystem solvedFirefliesPrefab;
    /// <summary>
    /// For both the menu bar and message pairs, the non-handheld prefab is used when
    /// MetaCam.PreferredMenuResolution is above r1x.
    /// </summary>
    public MenuBar menuBarHandheldPrefab;
    public MenuBar menuBarPrefab;
    public InGameMessage messageHandheldPrefab;
    public InGameMessage messagePrefab;

    // Sound Prefabs
    public AudioClip colorSound;
    public AudioClip sleepWarnSound;
    public AudioClip lockWarnSound;
    public AudioClip moonPearlSound;
    public AudioClip stickyStuckSound;
    public AudioClip stickyBreakSound;
    /// <summary>
    /// DropHelper picks one of these with Random.Range(0, 3), which returns 0, 1 or 2, so at least
    /// three clips are needed.
    /// </summary>
    public AudioClip[] dropSounds;
    public AudioClip trainSound;
    /// <summary>
    /// Only element 0 is used here, as the flip tutorial sound.
    /// </summary>
    public AudioClip[] flipSounds;
    public AudioClip sleepSound;
    public AudioClip tranceSound;
    public AudioClip awakeSound;

    // UI Elements
    public MenuBar menuBar;
    /// <summary>
    /// The actions of these buttons are set in Start, and the interactive setter enables and
    /// disables them together with the puzzle.
    /// </summary>
    public Button cheatButton;
    public Button cheatPearlButton;
    public Button cheatGlyphButton;
    public bool cheated;

    // Orientation Support
    private ScreenOrientation orientation = ScreenOrientation.Portrait;

    // Ditties
    public Ditty solvedDittyPrefab;
    public Ditty masteredDittyPrefab;

    // Physics Code ////////////////////////////////////////////////////////////

    private void Grab(Vector2 screen, int fingerId)
    {
        // Don't grab if we're not interactive.

        if (!_interactive)
        {
            return;
        }

        // Check for a grabbale dynamic block the user wants to move first.

        Vector3 world = Camera.main.ScreenToWorldPoint(screen);
        Block block = grid.GrabableBlockAt(world);

        if (block != null)
        {
            // fingerId binds later Move and Drop events to this block. moveOffset records where
            // the touch landed relative to the block's master transform. dragGoal starts at the
            // touch point, and Move then updates it.
            block.fingerId = fingerId;
            block.moveOffset = world - block.masterTransform.position;
            block.dragGoal = world;

            dragBlocks.Add(block);

            GrabBlock(block);

            // GrabBlock appends the new group's colliders at the end of the list. Reversing the
            // list puts them at the front, so they move first in FixedUpdate's passes. A single
            // collider needs no reorder.
            if (dynamicColliders.Count > 1)
            {
                dynamicColliders.Reverse();
            }

            // It's possible a grabbing a dynamic block joins a sleeper to an
            // entangle group, and thus makes hypnotrance available.

            grid.CheckHypnos();
        }

        // Now check for a controllable block without the keys.

        else if ((block = grid.BlockAt(world)) != null)
        {
            // When the entangle group's master is sleeping, every member shakes and the sleeping
            // members also shudder, even if the touched block is awake.
            if (block.entangleId != Entangle.None && block.entangleMaster.isSleeping)
            {
                // Shake sleepers first for teaching how they cannot escape.

                foreach (Block b in block.entangleMaster.blocks)
                {
                    if (b.isSleeping)
                    {
                        b.SleepShudder();
                    }
                    b.Shake();
                }
                AudioSource.PlayClipAtPoint(sleepWarnSound, Vector3.zero);
            }
            else if (block.isLocked || block.isSleeping || block.isSticky || (block.typeId == BlockType.Train && !((TrainBlock)block).isHead))
            {
                // If the user tries to drag a locked or sleeping block, it
                // just nudges back and forth.

                if (block.isSleeping)
                {
                    block.SleepShudder();
                    AudioSource.PlayClipAtPoint(sleepWarnSound, Vector3.zero);
                }
                else if (block.isSticky)
                {
                    block.StickyStuck();
                    AudioSource.PlayClipAtPoint(stickyStuckSound, Vector3.zero);
                }
                else
                {
                    block.Shake();
                    AudioSource.PlayClipAtPoint(lockWarnSound, Vector3.zero);
                }
            }
        }

        // Then check for the moon pearl, since it's not exactly on a grid spot.

        else if (pearlCell == BlockGrid.CellAt(world))
        {
            GrabMoonPearl();
        }
    }

    /// Helpers ///

    // Careful: This method has nonobvious behavior. If the block is
    // entangled, it also puts the entire group in the list, so the caller
    // needs to check whether the block is the lastBlock before grabbing
    // attachments.

    private void AddBlockToListAll(Block block, List<Block> list)
    {
        // For an entangled block, the first call sets isEntangled on the whole group. Later calls
        // for any member of that group therefore add nothing, which keeps the group from being
        // queued twice.
        if (block.entangleId == Entangle.None)
        {
            // Puts the single block into the list, including attachements == this algorithm.

            AddBlockToList(block, list);
        }
        else if (!block.isEntangled)
        {
            // Puts the master into the list and sets its lastBlock to move. It
            // also updates all entangled blocks to be entangled and move, but
            // not to call their prior move methods.

            block.entangleMaster.isEntangled = true;
            // The grabbed block is moved to the front of the master's list, so the group is added
            // to the list starting from it.
            block.entangleMaster.blocks.Remove(block);
            block.entangleMaster.blocks.Insert(0, block);
            foreach (Block b in block.entangleMaster.blocks)
            {
                b.isEntangled = true;
                AddBlockToList(b, list);
                // Every member first gets the collide-only move. After the loop, lastBlock's Move
                // is replaced with the grabbed block's own attached or dragged move delegate, so a
                // single member drives the group while the rest only collide.
                b.Move = new BlockEventMethod(b.MoveOnlyCollide);
            }
            block.entangleMaster.lastBlock.Move = block.isAttached ? block.attachedMoveMethod : block.draggedMoveMethod;
            // An unattached flip also hands its stepped finish to lastBlock, matching what
            // GrabFlip gives a non-entangled flip.
            if (block.typeId == BlockType.Flip && !block.isAttached)
            {
                block.entangleMaster.lastBlock.FinishPhysics = new BlockEventMethod(block.FinishPhysicsStepped);
            }
        }
    }

    /// <summary>
    /// A train block that is not yet active brings its whole train into the list first, and is then
    /// appended itself.
    /// </summary>
    private void AddBlockToList(Block block, List<Block> list)
    {
        // We allow non-active train segments to be attached to other things,
        // such that dragging the block drags the other trains. Otherwise, we
        // prohibit the caller from changing the segmentId or head on any active
        // segments.

        if (block.typeId == BlockType.Train && !block.isActiveTrainSegment)
        {
            AddTrainToList((TrainBlock)block, list);
        }
        list.Add(block);
    }

    private void AddTrainToList(TrainBlock train, List<Block> list)
    {
        if (!train.isActiveTrainSegment)
        {
            // If the root train block isn't active we have to do a lot to make
            // the thing active.

            train.isActiveTrainSegment = true;

            // The head follows the grab as usual. All other segments and the
            // tail move via a train block method. We also update all their
            // colliders to be locked so that they can push each other around
            // but cannot attempt to move on their own. This updates their Move
            // method to update the energy. The tail's move energy won't change,
            // but it also ignores the tail's own Finish event to acquire a
            // snap. The move energy for the tail must remain the sum of all
            // segments in the train - we want the tail to be able to
            // potentialy push the head into any position.

            train.head = train;
            train.Move = new BlockEventMethod(train.MoveStepped);
            train.SetTrainJointActive(true);
            train.FinishPhysics = new BlockEventMethod(train.FinishPhysicsStepped);

            // Every entry of segments except the final one is marked active, given an active joint
            // and added directly. The far end is configured as otherHead below.
            for (int i = 0; i < train.segments.Count - 1; i++)
            {
                train.segments[i].isActiveTrainSegment = true;
                train.segments[i].SetTrainJointActive(true);
                list.Add(train.segments[i]);
            }

            // otherHead is marked active before AddBlockToListAll runs. AddBlockToList therefore
            // does not re-enter AddTrainToList for it, while AddBlockToListAll still pulls in
            // otherHead's entangle group if it has one.
            TrainBlock block = train.otherHead;
            block.isActiveTrainSegment = true;
            block.Move = new BlockEventMethod(block.MoveTrainSegment);
            block.FinishPhysics = new BlockEventMethod(block.FinishPhysicsNone);
            block.SetTrainJointActive(true);

            // We use the Add blocks **ALL** block method to make sure the
            // other end of the train does not have some attachments.

            AddBlockToListAll(block, list);
        }
    }

    /// <summary>
    /// Breadth-first walk over everything the grab carries along. Wave 0 is the root, plus its
    /// entangle group or train. Each later wave holds the attachments of the previous wave. For
    /// example, if A holds B and B holds C, grabbing A gives priorities A=0, B=1 and C=2. Each
    /// block is unlocked, unlinked, removed from the grid, and has its collider moved to the
    /// dynamic list.
    /// </summary>
    private void GrabBlock(Block rootBlock)
    {
        // Gather all dynamic blocks from the root, which is the one the user
        // manipulated grabbing.

        List<Block> curArray = new List<Block>();
        List<Block> newArray = new List<Block>();

        AddBlockToListAll(rootBlock, curArray);

        // Iterate in waves from a queue of prior blocks which are still added
        // so that we can disable locked and dynamic flags appropriately to
        // recursively update all blocks already affected in blockLists.

        int blockPriority = 0;
        while (curArray.Count > 0)
        {
            foreach (Block block in curArray)
            {
                // Lower the priority for deeper blocks, first from the root
                // to the outermost, then from the outermost to the root, so
                // the outermost blocks are analyzed for collision first.

                block.blockCollider.priority = blockPriority;

                // Unlock all collider axes. These flags are important during
                // movment, but a grabbed block can do whatever it wants.

                block.blockCollider.lockX = CollLock.None;
                block.blockCollider.lockY = CollLock.None;

                // Unlink all prior links, which also causes a UI update and
                // sound to play that tells the user they broke a link.

                if (block.colorId != BlockColor.None)
                {
                    // GrabColorBlock runs before grid.RemoveBlock below, so the grid still reports
                    // this block at the glyph cells it covered.
                    GrabColorBlock(block);
                }

                // We need to know where the block is scanning for blocks to
                // wake up and display snap warnings for any locked blocks in
                // our way.

                block.stepCell = BlockGrid.ClosestCell(block.transform.position);

                // Remember the step start at grab time to track visuals even
                // when the block is manipulated atypically, i.e. Undo.

                block.stepStart = block.masterTransform.position;

                // Only a flip that is itself held by a finger (fingerId set in Grab) leaves its
                // colour list here. Flips carried along as attachments keep their fingerId of -1.
                if (block.typeId == BlockType.Flip && block.fingerId != -1)
                {
                    GrabFlip((FlipBlock)block);
                }
                if (block.typeId == BlockType.Hypno)
                {
                    // The user will no longer be allowed to snap the hypno,
                    // so we remove the wave display.
                    block.HideHypnoWave();
                }

                // This is the only place we proactively call the BlockGrid to
                // remove a possibly locked or dynamic cell. This implies we may
                // still need to process this method after we return, as not
                // every grab method removes the locked block.

                grid.RemoveBlock(block);

                // Also, add all attachements which may recursively have others.
                // Note the entangled hack here, which depends on properties of
                // the call stack here to constrain behaviors.

                if (block.entangleId == Entangle.None || block == block.entangleMaster.lastBlock)
                {
                    foreach (Block b in block.attachedBlocks)
                    {
                        AddBlockToListAll(b, newArray);
                    }
                }

                // Finally, we have to resort the sprites for depth sorting. We
                // have to set static then dynamic so the dynamic will override.

                StartCoroutine(block.UpdateSpriteDepthCoroutine());

                // Add block to new array and dynamically move collider instance,
                // so theoretically we have identical static and dynamic objects.

                dynamicColliders.Add(block.blockCollider);
                staticColliders.Remove(block.blockCollider);
            }

            // Swap arrays in their memory then clear the new array, so we
            // recursively iterate all attachments and even unlocked links.

            List<Block> t = curArray;
            curArray = newArray;
            newArray = t;

            newArray.Clear();

            // We also update the depth for the next recursive level, even if it
            // occurs after we clear the block list. We don't need to post-
            // process, so the last level in does not wind up with a depth.

            blockPriority++;
        }
    }

    /// <summary>
    /// Walks the floor glyphs by index. The copy on the glyph this block covered is hidden and its
    /// slot cleared. When the puzzle is mastered, the other copies drop back to the floor glyph's
    /// alpha and stop glowing, because lifting any coloured block breaks the complete set.
    /// </summary>
    public void GrabColorBlock(Block block)
    {
        // Remove the floor marker.

        int index = 0;
        foreach (Glyph g in floorGlyphs)
        {
            if (grid[g.cell.c, g.cell.r] == block && blockGlyphs[index] != null)
            {
                blockGlyphs[index].Hide();
                blockGlyphs[index] = null;
            }
            else if (blockGlyphs[index] != null)
            {
                if (previousMaster || menuBar.mastered)
                {
                    blockGlyphs[index].showAlpha = floorGlyphs[index].showAlpha;
                    blockGlyphs[index].Unglow();
                }
            }

            index++;
        }

        // Unlink any prior links.

        UnlinkBlock(block);
    }

    /// <summary>
    /// Takes the flip out of its current colour list and records oldColorId. CompleteFlipSnap
    /// compares against it to tell whether landing changed the colour. The list is created first
    /// when the slot is null, so that Remove has a list to act on.
    /// </summary>
    public void GrabFlip(FlipBlock flip)
    {
        if (blockLists[(int)flip.colorId] == null)
        {
            blockLists[(int)flip.colorId] = new List<Block>();
        }
        blockLists[(int)flip.colorId].Remove(flip);

        flip.oldColorId = flip.colorId;

        // Entangled flips get their stepped finish through lastBlock in AddBlockToListAll instead.
        if (flip.entangleId == Entangle.None)
        {
            flip.FinishPhysics = new BlockEventMethod(flip.FinishPhysicsStepped);
        }
    }

    /// <summary>
    /// A link belongs to a whole colour. Breaking it for one block unlinks every block in that
    /// colour's list and clears allColorsLinked. A block that is not linked changes nothing.
    /// </summary>
    public void UnlinkBlock(Block block)
    {
        if (block.isLinked)
        {
            List<Block> blocks = blockLists[(int)block.colorId];
            if (blocks != null)
            {
                foreach (Block b in blocks)
                {
                    b.SetLinked(false);
                }
            }
            allColorsLinked = false;
        }
    }

    /// <summary>
    /// Linear search that returns the first held block with this finger, or null when the finger
    /// holds nothing, for example a touch that began on the menu bar.
    /// </summary>
    private Block BlockWithFingerId(int fingerId)
    {
        foreach (Block block in dragBlocks)
        {
            if (block.fingerId == fingerId)
            {
                return block;
            }
        }
        return null;
    }

    /// <summary>
    /// Only the target point changes here. The block actually travels toward it inside FixedUpdate
    /// through its Move delegate.
    /// </summary>
    private void Move(Vector2 screen, int fingerId)
    {
        Block block = BlockWithFingerId(fingerId);
        if (block != null)
        {
            block.dragGoal = Camera.main.ScreenToWorldPoint(screen);
        }
    }

    private void Drop(int fingerId)
    {
        Block block = BlockWithFingerId(fingerId);
        if (block != null)
        {
            // A fingerId of -1 marks the block as no longer held. GrabBlock relies on this to skip
            // GrabFlip for flips that are carried along.
            block.fingerId = -1;
            moveCount++;

            dragBlocks.Remove(block);
            block.Drop();
        }
    }

    // If the root block is a train and it's part of the active grab, we call
    // this method from DropHelper. This method is a total mess of cases.

    private void DropTrainBlock(TrainBlock train)
    {
        train.isActiveTrainSegment = false;

        for (int i = 0; i < train.segments.Count - 1; i++)
        {
            train.segments[i].isActiveTrainSegment = false;
            DropHelper(train.segments[i]);
        }

        train.otherHead.isActiveTrainSegment = false;
        train.otherHead.Drop();
    }

    /// <summary>
    /// Resets the collider priority of every block attached below this one, recursively, to -1. The
    /// block's own priority is left unchanged.
    /// </summary>
    private void DropStickyHierarchy(Block block)
    {
        foreach (Block child in block.attachedBlocks)
        {
            child.blockCollider.priority = -1;
            DropStickyHierarchy(child);
        }
    }

    /// <summary>
    /// Called for a released block. For an active train it first releases the whole chain. It then
    /// clears attachment priorities and starts the snap. A successful Snap with a colour or a flip
    /// adds to snapCount, which CompleteSnap later decrements under the same condition.
    /// </summary>
    public void DropHelper(Block block)
    {
        if (block.typeId == BlockType.Train && block.isActiveTrainSegment)
        {
            // This method calls back to this method for each child block, so we
            // don't need to recurse specifically on this one. See the logic in
            // DropTrainBlock.
            DropTrainBlock((TrainBlock)block);
        }

        DropStickyHierarchy(block);

        // Only attempt to snap when we encounter the root block which triggered
        // Drop. We don't release a snapped block until we are all done.

        if (block.Snap())
        {
            if (block.typeId != BlockType.Flip && block.typeId != BlockType.Train)
            {
                // Flips and trains are skipped here, since they have their own clips in flipSounds
                // and trainSound.
                audio.PlayOneShot(dropSounds[Random.Range(0, 3)]);
            }

            // This is a pain, but the base blocks that don't define a color or
            // get a lock aren't added to the block list, so we have to approx-
            // imate a color here. Flips are the only non-colored blocks we
            // inspect in GrabBlock, so we count them too.

            if (block.colorId != BlockColor.None || block.typeId == BlockType.Flip)
            {
                snapCount++;
            }
        }
    }

    /// <summary>
    /// Makes sure the flip sits in the list of the colour it landed with. If that colour changed
    /// since the grab, any existing link of the new colour is broken, because the flip now joins
    /// that colour. The old colour is then re-evaluated with sound, since losing the flip may
    /// complete it.
    /// </summary>
    private void CompleteFlipSnap(FlipBlock block)
    {
        int ci = (int)block.colorId;

        // Synchronize lists.

        if (blockLists[ci] == null)
        {
            blockLists[ci] = new List<Block>();
        }

        if (!blockLists[ci].Contains(block))
        {
            blockLists[ci].Add(block);
        }

        if (block.oldColorId != block.colorId)
        {
            // Unlay the old block with our unique color. Note
            // that Flips don't really have links, but they do have a
            // nice broken noise to tell the user they need two Flips.

            Block b = blockLists[ci][0];

            if (b != block && b.isLinked)
            {
                UnlinkBlock(b);
                grid.UnlinkColor(b.colorId);
            }

            int oci = (int)block.oldColorId;
            List<Block> bl = blockLists[oci];
            // oldBlock is null when the old colour's list is missing or empty. In that case there
            // is nothing left to re-link.
            Block oldBlock = (bl == null || bl.Count <= 0) ? null : bl[0];

            // Reevaluate the prior color list now that the flip is gone. But,
            // only if the prior list has size equal to a nonzero length, so
            // we don't get a color sound or link.

            if (oldBlock != null && oldBlock != block)
            {
                CheckColor(oldBlock, true);
            }

            block.oldColorId = block.colorId;
        }

        // An entangled flip's group marker is retinted to the group colour at EntangleAlpha, in
        // case the flip's own colour change altered it.
        if (block.entangleId != Entangle.None)
        {
            Color clr = block.GetEntangleColor();
            clr.a = Block.EntangleAlpha;

            block.entangleSprite.color = clr;
        }
    }

    /// <summary>
    /// Finishes one block's landing. It balances snapCount, releases attachments, and returns
    /// colliders to the static list: the whole entangle group, or the block plus every train
    /// segment. Finally it commits the grid, whose callback runs the link, solve, glyph and undo
    /// logic.
    /// </summary>
    public void CompleteSnap(Block block)
    {
        // Decrement the number of colored blocks snapping. ColorBlock's
        // GrabBlock casts and FlipBlock's callback in DropHelper ensure we
        // always match every Sanp call with a CompleteSnap call.

        if (block.colorId != BlockColor.None || block.typeId == BlockType.Flip)
        {
            snapCount--;
        }

        // Drop the block's attachments first, in case they need the block
        // snapping into place to fit exactly.

        foreach (Block attached in block.attachedBlocks)
        {
            attached.attachGoal = null;
            attached.Drop();
        }
        // Emptying the list means a later grab of this block no longer carries those blocks unless
        // they are attached again.
        block.attachedBlocks.Clear();

        // If this is an entangled block we must drop the entire group, not just
        // this one.

        if (block.entangleId != Entangle.None)
        {
            foreach (Block b in block.entangleMaster.blocks)
            {
                MakeColliderStatic(b);

                if (b.typeId == BlockType.Flip)
                {
                    CompleteFlipSnap((FlipBlock)b);
                }
            }
        }
        else
        {
            if (block.typeId == BlockType.Flip)
            {
                CompleteFlipSnap((FlipBlock)block);
            }

            // Become a static collider for other active movement and transparent
            // BlockGrid.

            MakeColliderStatic(block);

            // A train only becomes static as a unit: the joints of the head and of every segment
            // are switched off and each segment's snapping flag is reset.
            if (block.typeId == BlockType.Train)
            {
                TrainBlock train = (TrainBlock)block;
                train.SetTrainJointActive(false);

                foreach (TrainBlock segment in train.segments)
                {
                    segment.isSnapping = false;
                    segment.SetTrainJointActive(false);

                    MakeColliderStatic(segment);
                }
            }
        }

        // CommitAdds calls back to us when the grid is updated, which may
        // perform logic associated with a puzzle solve.

        grid.CommitAdds(true);
    }

    // Helper Methods ///////////////////////////////////////////////////////////////////////////

    // This method copominds all the functionality required to move a block from
    // the dynamic list to the static list.
    private void MakeColliderStatic(Block block)
    {
        staticColliders.Add(block.blockCollider);
        dynamicColliders.Remove(block.blockCollider);

        grid.AddBlock(block);
    }

    // Callbacks ///////////////////////////////////////////////////////////////

    // ** Grid ** //

    /**
     * Callback invoked by BlockGrid when they have all blocks have returned to the grid.
     */
    public void BlockGridDidCommitAdds()
    {
        bool wasSolved = menuBar.solved;
        bool wasMastered = menuBar.mastered;

        // Scan and detect a solve - if all blocks are crates, do it.
        bool canBecomeSolved = true;
        foreach (Block block in dragBlocks)
        {
            if (block.typeId != BlockType.Crate)
            {
                canBecomeSolved = false;
                break;
            }
        }

        if (canBecomeSolved && snapCount == 0)
        {
            CheckPuzzle();
        }

        // Glyph Highlights

        CheckGlyphs();

        // Fanfare

        if (menuBar.mastered && !wasMastered)
        {
            // Mastery takes precedence, so a commit that solves and masters at once plays only the
            // mastered ditty.
            solvedFireflies.emissionRate = MasteredEmissionRate;
            solvedFireflies.maxParticles = MasteredMaxParticles;

            Instantiate(masteredDittyPrefab);
        }
        else if (!wasSolved && menuBar.solved)
        {
            Instantiate(solvedDittyPrefab);
        }

        // Save the game state if the user reached a new solve or mastery.

        if ((!previousSolve && menuBar.solved) || (!previousMaster && menuBar.mastered))
        {
            SaveSolvedPuzzleData();
        }

        // Update our undo state if we fell into place.

        if (dynamicColliders.Count == 0 && moveCount > state.moveCount)
        {
            UpdateState();
        }
    }

    /// Color ///

    // The Block argument is any block in the list to perform analysis on. This
    // use of a list as an identifier is kind of nasty and a little confusing.

    public bool CheckColor(Block block, bool playSound)
    {
        // Otherwise, check our entire mess to see if the user solved the thing.

        foreach (Block b in dragBlocks)
        {
            if (b.colorId == block.colorId)
            {
                // Don't check linkage if another block of our lcolor still
                // grabbed.
                return false;
            }
        }

        // See if we have a link for each block and play the color sound if so.

        List<Block> linked = grid.LinkedBlocks(block);
        if (blockLists[(int)block.colorId].Count > 1 && linked.Count == blockLists[(int)block.colorId].Count)
        {
            foreach (Block b in linked)
            {
                b.SetLinked(true);
            }

            grid.LinkColor(block.colorId);
            if (playSound)
            {
                AudioSource.PlayClipAtPoint(colorSound, Vector3.zero);
            }

            return true;
        }
        return false;
    }

    /// <summary>
    /// Dims walls, crates, hypnos and the pearl. It also dims floor glyphs, except in the mastered
    /// look, and spawns fireflies 4.5 units in front of the camera, turned -90 degrees in
    /// landscape. OnCompleteShow reads solvedFireflies right after calling this.
    /// </summary>
    private void ShowSolved()
    {
        // Begin the solved menu and show the fadeout on all solid blocks.

        menuBar.ShowSolvedMenu();
        wallGrid.Darken();

        // Darken small blocks.

        foreach (Block block in allBlocks)
        {
            if (block.typeId == BlockType.Crate ||
                block.typeId == BlockType.Hypno)
            {
                block.Darken();
            }
        }

        if (moonPearl != null)
        {
            moonPearl.Darken();
        }

        // Don't darken the glyphs when in the mastered state.

        if (!previousMaster && !menuBar.mastered)
        {
            foreach (Glyph glyph in floorGlyphs)
            {
                glyph.Darken();
            }
        }

        // Show some fireflies that dance.

        solvedFireflies = (ParticleSystem)Instantiate(solvedFirefliesPrefab, Camera.main.transform.position + new Vector3(0, 0, 4.5f), Quaternion.Euler(new Vector3(0, 0, orientation == ScreenOrientation.LandscapeLeft ? -90 : 0)));
    }

    /// <summary>
    /// The puzzle counts as solved when every block in every non-null colour list is linked. A
    /// scene with no coloured blocks passes at once. ShowSolved runs only on the first success.
    /// </summary>
    private bool CheckPuzzle()
    {
        // For each list, make sure the linked flag is set on each block.

        foreach (List<Block> blocks in blockLists)
        {
            if (blocks != null)
            {
                foreach (Block b in blocks)
                {
                    if (!b.isLinked)
                    {
                        return false;
                    }
                }
            }
        }

        allColorsLinked = true;

        // The user has solved the puzzle!

        if (!menuBar.solved)
        {
            ShowSolved();
        }

        return true;
    }

    /// State ///

    private void SaveSolvedPuzzleData()
    {
        // Remember that the user had the game at a solved or mastery state.
        previousSolve = true;
        previousMaster = menuBar.mastered;

        // Save the puzzle data.
        GameControl gc = GameControl.instance;
        gc.SetCurrentPuzzleState(previousMaster ? ProgressState.Mastered : ProgressState.Solved);

        // Record completion time and movecount.

        PuzzleData data = gc.GetPuzzleData();
        if (data.leastMoves == 0 || moveCount < data.leastMoves)
        {
            gc.SetPuzzleLeastMoves(null, moveCount);
        }
        if (data.bestTime == 0 || playTime < data.bestTime)
        {
            gc.SetPuzzleBestTime(null, playTime);
        }

        // Save to player_prefs.

        gc.Save();
    }

    /// <summary>
    /// Two passes over the floor glyphs in index order. The first counts glyphs covered by a block
    /// other than a crate or hypno, and destroys the copies on uncovered ones. The second shows,
    /// glows or unglows the copies on covered glyphs. For example, 3 glyphs with 2 covered gives
    /// allMatch false and alpha 0.2. The puzzle is mastered only when every glyph is covered and
    /// every colour is linked, and never when it has no glyphs.
    /// </summary>
    private void CheckGlyphs()
    {
        // For each glyph, make sure it is covered by a block that isn't a crate or hypno.

        int numMatches = 0;
        int numGlyphs = 0;

        foreach (Glyph glyph in floorGlyphs)
        {
            Block b = grid[glyph.cell.c, glyph.cell.r];

            if (b != null && b.typeId != BlockType.Crate && b.typeId != BlockType.Hypno)
            {
                numMatches++;
                // In this pass numGlyphs only tracks the index into blockGlyphs. It is incremented
                // on both branches.
                numGlyphs++;
            }
            else
            {
                // We can't distinguish between the first and second hypno necessarily.
                if (blockGlyphs[numGlyphs] != null)
                {
                    Destroy(blockGlyphs[numGlyphs].gameObject);
                    blockGlyphs[numGlyphs] = null;
                }
                numGlyphs++;
            }
        }

        bool allMatch = (numMatches == floorGlyphs.Length) && allColorsLinked;

        // Trigger mastery and save if we're a new master.

        if (floorGlyphs.Length > 0 && allMatch && !menuBar.mastered)
        {
            menuBar.mastered = true;

            if (!GameControl.instance.glyphTutorial)
            {
                GameControl.instance.glyphTutorial = true;
                ShowMessage(MessageId.TutorialMastery);
            }
        }

        float alpha = (allMatch ? 1 : 0.2f);

        numGlyphs = 0;

        foreach (Glyph glyph in floorGlyphs)
        {
            Block b = grid[glyph.cell.c, glyph.cell.r];

            if (b != null && b.typeId != BlockType.Crate && b.typeId != BlockType.Hypno)
            {
                if (previousMaster || menuBar.mastered)
                {
                    // Don't animate a fade if back transitioning from menu.
                    if (wallGrid.isDarkening)
                    {
                        // Cancels the fade tween running on the floor glyph while the walls are
                        // darkening, so the faded colour set next is not overwritten.
                        LeanTween.cancel(glyph.gameObject);
                    }

                    // Don't bother sprite tinting - it stacks with the color.
                    glyph.color = new Color(1, 1, 1, 0.3f);
                    glyph.showAlpha = 0.25f;
                }

                if (blockGlyphs[numGlyphs] == null)
                {
                    // The copy is placed at the cell centre. For example, column 2 gives x = 2.5
                    // block widths. baseZ is then set to -1.
                    blockGlyphs[numGlyphs] = (Glyph)Instantiate(glyph, new Vector3(Block.Size.x * (glyph.cell.c + 0.5f), Block.Size.y * (glyph.cell.r + 0.5f), 2), Quaternion.identity);

                    blockGlyphs[numGlyphs].baseZ = -1;

                    if (allMatch)
                    {
                        blockGlyphs[numGlyphs].color = Color.white;
                        blockGlyphs[numGlyphs].showAlpha = 1;
                    }
                    blockGlyphs[numGlyphs].Show(alpha, allMatch);
                }
                else
                {
                    if (allMatch)
                    {
                        blockGlyphs[numGlyphs].Glow(alpha);
                    }
                    else
                    {
                        blockGlyphs[numGlyphs].showAlpha = 0.25f;
                        blockGlyphs[numGlyphs].Unglow();
                    }
                }
            }

            numGlyphs++;
        }
    }

    /// Moon Pearl ///

    private void GrabMoonPearl()
    {
        if (moonPearl != null && !moonPearl.isFound)
        {
            AudioSource.PlayClipAtPoint(moonPearlSound, Vector3.zero);

            moonPearl.isFound = true;

            // Save state.

            GameControl gc = GameControl.instance;
            gc.SetCurrentPuzzleMoonPearl();

            // Fly the pearl to the solved menu or main menu.

            Transform glow = moonPearl.transform.GetChild(0);
            glow.GetComponent<SpriteRenderer>().sortingOrder = 2;

            Vector3 pos = (menuBar.solved ? menuBar.solvedPearlButton.transform : menuBar.defaultPearlButton.transform).position;
            Vector3 start = glow.position;
            start.z = pos.z;
            glow.position = start;

            LeanTween.move(glow.gameObject, pos, 0.35f).setEase(LeanTweenType.easeInOutCubic).setOnComplete(OnMoonGrabComplete);

            // Advance tutorial.

            if (!gc.moonPearlTutorial)
            {
                gc.moonPearlTutorial = true;
                ShowMessage(MessageId.TutorialMoonPearl);
            }

            gc.Save();
        }
    }

    /// <summary>
    /// Moves the glow under the default menu's pearl button at a zero local offset. On the
    /// higher-resolution menu it is scaled to 0.75. A clone is made for the solved menu's button.
    /// Start also calls this for a pearl found earlier, skipping the flight.
    /// </summary>
    private void OnMoonGrabComplete()
    {
        Transform glow = moonPearl.transform.GetChild(0);
        glow.parent = menuBar.defaultPearlButton.transform;
        glow.localPosition = Vector3.zero;
        glow.localRotation = Quaternion.identity;

        if (MetaCam.PreferredMenuResolution > MenuResolution.r1x)
        {
            glow.localScale = Vector3.one * 0.75f;
        }

        // Instantiate a copy for the solved menu and set it as a grandchild.
        Transform child = (Transform)Instantiate(glow);
        child.parent = menuBar.solvedPearlButton.transform;

        child.localPosition = Vector3.zero;
        child.localRotation = Quaternion.identity;
    }

    /// Undo ///

    private void UpdateState()
    {
        // Only snapshot the game state if at least one block moved.

        PuzzleState state = this.state.Clone();
        bool anyChanged = false;

        int index = 0;
        foreach (Block block in allBlocks)
        {
            if (state.CacheBlockAt(index, block, orientation))
            {
                anyChanged = true;
            }

            index++;
        }

        if (anyChanged)
        {
            state.playTime = playTime;
            state.moveCount = moveCount;

            state.solved = menuBar.solved;
            state.mastered = menuBar.mastered;

            undoState = this.state;
            this.state = state;

            menuBar.SetUndoState(UndoState.Undo);
        }
    }

    /// <summary>
    /// Runs only when nothing is moving and state is ahead of undoState. Afterwards state becomes a
    /// copy of undoState, so the guard fails until another move settles. For example, undoing from
    /// 5 moves to 4 leaves both snapshots at 4, and a second Undo does nothing.
    /// </summary>
    public void Undo()
    {
        // Only undo a decent state if all of the blocks aren't moving.

        if (dynamicColliders.Count == 0 && state.moveCount > undoState.moveCount)
        {
            grid.ClearGrids();
            allColorsLinked = false;

            int index;

            // Clear the Glyph states.

            index = 0;
            foreach (Glyph glyph in blockGlyphs)
            {
                if (glyph != null)
                {
                    glyph.showAlpha = floorGlyphs[index].showAlpha;
                    glyph.Unglow();
                }
                index++;
            }

            // Move the blocks to their assigned position.

            index = 0;
            foreach (Block block in allBlocks)
            {
                // Each flip is taken out of the list for its current colour and re-added under
                // whatever colour the restored snapshot gives it, keeping the colour lists
                // consistent with the restored colours.
                if (block.typeId == BlockType.Flip)
                {
                    blockLists[(int)block.colorId].Remove(block);
                }

                undoState.RepositionBlockAt(index, block, orientation);

                if (block.typeId == BlockType.Flip)
                {
                    blockLists[(int)block.colorId].Add(block);
                }

                grid.AddBlock(block);

                index++;
            }

            // Committing every block again rebuilds links and glyph state from scratch, since the
            // grids and allColorsLinked were cleared above.
            grid.CommitAdds(false);

            // Update the train link widths.

            foreach (TrainJoint joint in trainJoints)
            {
                joint.UpdatePosition();
            }

            // Switch the record to the undo state, save, and update the menu (which may lock the Undo button).

            playTime = undoState.playTime;
            moveCount = undoState.moveCount;

            state = undoState.Clone();
            // One undo step is kept: after it the menu offers Reset, or nothing at zero moves.
            menuBar.SetUndoState((moveCount == 0) ? UndoState.None : UndoState.Reset);
        }
    }

    /// MetaCam ///

    void OnApplicationPause(bool pauseStatus)
    {
        // Saves progress under the scene name whenever the app pauses mid-play. Start loads it
        // back with the same key.
        if (pauseStatus && interactive)
        {
            state.Save(Application.loadedLevelName);
        }
    }

    // Setup / Teardown and Show/Hide ///////////////////////////////////////////

    public bool interactive
    {
        get
        {
            return _interactive;
        }
        set
        {
            if (_interactive != value)
            {
                _interactive = value;
                Input.multiTouchEnabled = value;

                cheatButton.interactive = value;
                cheatGlyphButton.interactive = value;
                cheatPearlButton.interactive = value;
            }
        }
    }

    /// <summary>
    /// Found lazily on the main camera and cleared in OnDestroy, so the next scene's controller is
    /// looked up again.
    /// </summary>
    public static PuzzleController instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = Camera.main.GetComponent<PuzzleController>();
            }
            return _instance;
        }
    }

    /// <summary>
    /// The order of steps matters. Orientation is decided first, because wall colliders, glyph and
    /// pearl cells, and block snapshots are all built in it. The menu bar must exist before the
    /// saved state is loaded, because the reset buttons are set from it. All blocks start as static
    /// colliders, and they enter the grid only in OnCompleteShow.
    /// </summary>
    void Start()
    {
        // On a handheld device that MetaCam does not treat as handheld, rotation is gated through
        // ShouldRotate. Otherwise the onResize subscription below handles orientation.
        if (SystemInfo.deviceType == DeviceType.Handheld && !MetaCam.instance.handheld)
        {
            showing = true;
            MetaCam.instance.shouldRotate = new MetaCamShouldRotateHander(ShouldRotate);
        }

        // Orientation Support //

        wallGrid = MonoBehaviour.FindObjectOfType<WallGrid>();
        // A camera wider than tall starts in landscape. The wall grid is oriented and the camera's
        // local position goes through Util.FlipXY.
        if (Camera.main.pixelWidth > Camera.main.pixelHeight)
        {
            orientation = ScreenOrientation.LandscapeLeft;
            wallGrid.SetOrientation(orientation);
            Camera.main.transform.localPosition = Util.FlipXY(Camera.main.transform.localPosition);
        }

        // Static Colliders //

        BuildBaseStaticColliders();

        // Add the top bar which may change resolution.

        menuBar = (MenuBar)Instantiate(MetaCam.PreferredMenuResolution > MenuResolution.r1x ? menuBarPrefab : menuBarHandheldPrefab);
        menuBar.transform.parent = Camera.main.transform;

        // Optionally sync at most once per run.

        if (MetaCam.PreferredPuzzleResolution != SpriteResolution.r1x)
        {
            MetaCam.instance.sprites.SyncScene();
            MetaCam.instance.sprites.SyncResources();
        }

        // Setup Containers and State ///

        // Saved Puzzles Data

        GameControl gc = GameControl.instance;
        ProgressState progressState = gc.GetPuzzleState();

        previousMaster = (progressState == ProgressState.Mastered);
        // Mastered counts as solved as well, since the comparison includes every state ordered at
        // or after Solved.
        previousSolve = (progressState >= ProgressState.Solved);

        floorGlyphs = Object.FindObjectsOfType<Glyph>();
        // Sorting with Glyph.Compare gives each glyph a fixed index, which both glyphText lookups
        // and blockGlyphs slots rely on.
        System.Array.Sort(floorGlyphs, Glyph.Compare);
        blockGlyphs = new Glyph[floorGlyphs.Length];

        int index = 0;
        foreach (Glyph glyph in floorGlyphs)
        {
            if (orientation == ScreenOrientation.LandscapeLeft)
            {
                // In landscape each glyph cell is rotated clockwise and the glyph is moved to the
                // centre of its new cell.
                glyph.cell = Util.RotateCellClockwise(glyph.cell, 8, 1);
                glyph.transform.localPosition = new Vector3(Block.Size.x * (glyph.cell.c + 0.5f), Block.Size.y * (glyph.cell.r + 0.5f), glyph.transform.localPosition.z);
            }

            if (gc.currentChapterIndex > 0 && gc.currentPuzzleIndex >= 0)
            {
                // Each puzzle owns three characters and each chapter owns 16 puzzles. For example,
                // chapter 2, puzzle 1, glyph 0 reads character (1*48) + 3 + 0 = 51. A space maps
                // to the sprite "_", and any other character to its upper-case form.
                int glyphIndex = ((gc.currentChapterIndex - 1) * 3 * 16) + (gc.currentPuzzleIndex * 3) + index;
                char c = glyphText.text[glyphIndex];
                string spriteName = (c == ' ' ? "_" : c.ToString().ToUpper());
                glyph.spriteRenderer.sprite = MetaCam.instance.sprites.GetSpriteByName(spriteName);
            }

            // For a puzzle mastered earlier, the floor glyphs start in the faded mastered look.
            if (previousMaster)
            {
                glyph.color = new Color(1, 1, 1, 0.3f);
                glyph.showAlpha = 0.25f;
            }
            index++;
        }

        // Moon Pearl
        moonPearl = Object.FindObjectOfType<MoonPearl>();
        if (moonPearl != null)
        {
            pearlCell = BlockGrid.CellAt(moonPearl.transform.position);
            if (orientation == ScreenOrientation.LandscapeLeft)
            {
                // In landscape the cell is recomputed from the local position, rotated clockwise,
                // and the pearl is moved to that cell's centre.
                pearlCell = Util.RotateCellClockwise(BlockGrid.CellAt(moonPearl.transform.localPosition), 8, 1);
                moonPearl.transform.localPosition = new Vector3((pearlCell.c + 0.5f) * Block.Size.x, (pearlCell.r + 0.5f) * Block.Size.y, moonPearl.transform.localPosition.z);
            }
            if (GameControl.instance.GetPuzzleMoonPearl())
            {
                moonPearl.isFound = true;
                moonPearl.transform.GetChild(0).GetComponent<SpriteRenderer>().sortingOrder = 2;
                OnMoonGrabComplete();
            }
        }

        // Entanglement container.

        EntanglementMaster masterPrefab = Resources.Load<EntanglementMaster>("entanglement_master");
        // One master per entangle id, created lazily, so entangle ids must stay below 5.
        EntanglementMaster[] masters = new EntanglementMaster[5];

        // Create a grid and find all blocks, center them for grabbing.

        dragBlocks = new List<Block>();
        blockLists = new List<Block>[10];
        dynamicColliders = new List<BlockCollider>();

        grid = new BlockGrid(orientation);
        allBlocks = Object.FindObjectsOfType<Block>();

        bool immobileBlockDetected = false;

        // Load the state and set the menu bar reset state.

        this.state = PuzzleState.Load(Application.loadedLevelName);
        if (this.state != null)
        {
            moveCount = this.state.moveCount;
            playTime = this.state.playTime;

            // We must set the reset status first because it immediately affects the undo button interactivity.

            if (moveCount > 0)
            {
                menuBar.defaultResetButton.state = UndoState.Reset;
                menuBar.solvedResetButton.state = UndoState.Reset;
            }
        }
        else
        {
            this.state = new PuzzleState(allBlocks.Length);
        }
        // Because undoState starts as a copy of state, Undo stays unavailable until a new move
        // settles.
        this.undoState = this.state.Clone();

        index = 0;
        foreach (Block block in allBlocks)
        {
            // Update the collider position.

            block.blockCollider.Translate(block.transform.position);

            // If the saved puzzle state has a grid position, move there.
            // Otherwise, remember this position as the startup position.

            if (state.moveCount > 0)
            {
                state.RepositionBlockAt(index, block, orientation);
            }
            else
            {
                state.CacheBlockAt(index, block, orientation);
            }

            // Synchronize lists.

            if (block.colorId != BlockColor.None)
            {
                int ci = (int)block.colorId;
                if (blockLists[ci] == null)
                {
                    blockLists[ci] = new List<Block>();
                }
                blockLists[ci].Add(block);
            }

            // Any hypno or sleeping block causes the floating Z generator to be created once,
            // below. Hypno blocks are also registered with the grid.
            if (block.typeId == BlockType.Hypno || block.isSleeping)
            {
                immobileBlockDetected = true;
                if (block.typeId == BlockType.Hypno)
                {
                    // Create the Z sprites that float up.
                    grid.hypnoBlocks.Add(block);
                }
            }

            // Instantiate groups of blocks.

            if (block.entangleId != Entangle.None)
            {
                int eId = (int)block.entangleId;

                if (masters[eId] == null)
                {
                    masters[eId] = Instantiate(masterPrefab, Vector3.zero, Quaternion.identity) as EntanglementMaster;
                }
                masters[eId].AddBlock(block);
            }

            // Every block starts as a static collider. It is added to the grid only after the
            // intro, in OnCompleteShow.
            staticColliders.Add(block.blockCollider);

            index++;
        }

        trainJoints = Object.FindObjectsOfType<TrainJoint>();
        foreach (TrainJoint joint in trainJoints)
        {
            joint.UpdatePosition();
        }

        if (!MetaCam.instance.handheld)
        {
            // Tell the MetaCam we're interested in orientation changes.
            MetaCam.instance.onResize += new MetaCamResizeHandler(UpdateOrientation);
        }

        // Create a "Z" sprite generator if we have an immobile block type.

        if (immobileBlockDetected)
        {
            Instantiate(Resources.Load<SleepZs>("sleep_zs"), new Vector3(-100, -100), Quaternion.identity);
        }

        shadowShader = Shader.Find("Custom/ShadowMask");
        shadowCamera = Camera.main.transform.GetChild(0).GetComponent<Camera>();

        BuildShadowMask();

        // Background Color

        BlockColor color = (BlockColor)(GameControl.instance.currentChapterIndex - 1);
        camera.backgroundColor = WallGrid.BackgroundColorForId(color);

        // Cheats

        cheatButton.action = new ButtonDelegateAction(CheatSolve);
        cheatPearlButton.action = new ButtonDelegateAction(CheatPearl);
        cheatGlyphButton.action = new ButtonDelegateAction(CheatMaster);

        // Prepare to start the game.

        interactive = false;
        Show();

        Music.instance.PlayPuzzleMusic();
    }

    /// <summary>
    /// Counts an extra move and forces the solved presentation. cheated is set only when this call
    /// produced a new solve.
    /// </summary>
    private void CheatSolve(Button button)
    {
        bool wasSolved = menuBar.solved;
        moveCount++;
        if (!menuBar.solved)
        {
            ShowSolved();
        }
        if (menuBar.solved && !wasSolved)
        {
            SaveSolvedPuzzleData();
            cheated = true;
        }
    }

    private void CheatPearl(Button button)
    {
        GrabMoonPearl();
    }

    private void CheatMaster(Button button)
    {
        // Allowed only when every colour is linked and the puzzle is not already mastered. It
        // fades the floor glyphs and records Mastered as the puzzle state.
        if (allColorsLinked && !previousMaster)
        {
            foreach (Glyph glyph in floorGlyphs)
            {
                glyph.color = new Color(1, 1, 1, 0.25f);
            }

            previousMaster = true;
            menuBar.mastered = true;

            // Save the puzzle data.
            GameControl gc = GameControl.instance;
            gc.SetCurrentPuzzleState(ProgressState.Mastered);
        }
    }

    void OnDestroy()
    {
        if (_instance == this)
        {
            _instance = null;
        }
    }

    /// <summary>
    /// Picks the clip that accompanies the intro tutorial message. For entangled puzzles it uses
    /// the clip on any EntanglementMaster's AudioSource, and null when there is none.
    /// </summary>
    private AudioClip SoundForMessage(MessageId messageId)
    {
        switch (messageId)
        {
            case MessageId.TutorialLocked:
                return lockWarnSound;
            case MessageId.TutorialEntangled:
                EntanglementMaster entanglementMaster = Object.FindObjectOfType<EntanglementMaster>();
                return (entanglementMaster != null) ? entanglementMaster.audio.clip : null;
            case MessageId.TutorialSleeping:
                return sleepSound;
            case MessageId.TutorialSticky:
                return stickyStuckSound;
            case MessageId.TutorialCaterpillar:
                return trainSound;
            case MessageId.TutorialHypno:
                return tranceSound;
            case MessageId.TutorialFlip:
                return flipSounds[0];
        }
        return null;
    }

    /// <summary>
    /// Staged intro. Blocks appear at 1.4 s, or at 2.9 s for blocks tied to the tutorial message,
    /// and the message's sound plays at 3.1 s. Floor glyphs fade in from 1.7 s, each 0.07 s after
    /// the previous one, so four glyphs start at 1.70, 1.77, 1.84 and 1.91. The pearl appears 0.3 s
    /// after the blocks, and the menu bar 0.8 s after them before OnCompleteShow.
    /// </summary>
    private void Show()
    {
        showing = true;

        // Add the fade-in in case we aren't on the same scene as before.

        Fade fade = Camera.main.gameObject.AddComponent<Fade>();

        fade.fadeType = FadeType.In;
        fade.color = Camera.main.backgroundColor;

        // Show the rest of them.

        wallGrid.Show();

        // A game resumed with moves shows no tutorial, so no block is delayed.
        MessageId messageId = (moveCount > 0) ? MessageId.None : GameControl.instance.MessageIdForCurrentPuzzle();

        float normalDelay = 1.4f;
        float messageDelay = 2.9f;
        bool messageDelayed = false;

        foreach (Block block in allBlocks)
        {
            float delay = normalDelay;
            if (block.IsAssociatedWithMessage(messageId))
            {
                delay = messageDelay;
                messageDelayed = true;
            }
            block.Show(delay);
        }

        AudioClip clip = SoundForMessage(messageId);
        if (clip != null)
        {
            LeanTween.delayedSound(clip, Vector3.zero, 1.0f).setDelay(messageDelay + 0.20f);
        }

        // Show all glyphs after we're done. This might double-schedule a hypno, but that's okay because it's transparent.
        float normalGlyphDelay = normalDelay + 0.30f;
        foreach (Glyph glyph in floorGlyphs)
        {
            // Each glyph is made fully transparent and then tweened back to the alpha it had.
            float prevAlpha = glyph.spriteRenderer.color.a;
            glyph.spriteRenderer.color = Util.ClearAlpha(glyph.spriteRenderer.color);
            LeanTween.alpha(glyph.gameObject, prevAlpha, 0.4f).setDelay(normalGlyphDelay);
            normalGlyphDelay += 0.07f;
        }

        if (moonPearl != null)
        {
            moonPearl.Show(((messageDelayed) ? messageDelay : normalDelay) + 0.30f);
        }

        // With a delayed block the menu bar waits 2.9 + 0.8 = 3.7 s, otherwise 2.2 s.
        menuBar.Show(0.25f, ((messageDelayed) ? messageDelay : normalDelay) + 0.80f, OnCompleteShow);
    }

    /// <summary>
    /// Puts every block into the grid and commits. The callback links colours, checks for a solve
    /// and highlights glyphs for a restored layout, and only then is input enabled. mastered is
    /// restored before the solved check, so the fireflies use the mastered rate. ShowSolved is
    /// guarded because the commit may already have shown the solved menu.
    /// </summary>
    private void OnCompleteShow()
    {
        // Allow the user to drag puzzle pieces - must force instantaneum
        // because we're scheduling this after the glyphs complete. Call back
        // to us if we didn't move anything.

        foreach (Block block in allBlocks)
        {
            grid.AddBlock(block);
        }

        grid.CommitAdds(true);

        interactive = true;
        showing = false;

        // Restore the solved and mastered state if we have saved state.

        menuBar.mastered = state.mastered;

        if (state.solved && !menuBar.solved)
        {
            ShowSolved();

            if (menuBar.mastered)
            {
                solvedFireflies.maxParticles = MasteredMaxParticles;
                solvedFireflies.emissionRate = MasteredEmissionRate;
            }
        }

        // The tutorial message appears only on a fresh puzzle.
        if (moveCount == 0)
        {
            ShowMessage(GameControl.instance.MessageIdForCurrentPuzzle());
        }
    }

    /// <summary>
    /// Disables input and fades out to the colour of the destination. For the next puzzle that is
    /// its chapter's background. Otherwise the music fades and the colour is chosen from the
    /// chapter and chapterToComplete values. OnHideComplete loads the destination scene.
    /// </summary>
    public void Hide()
    {
        interactive = false;

        GameControl gc = GameControl.instance;

        // Fade the background out.

        Fade fade = Camera.main.gameObject.AddComponent<Fade>();

        fade.fadeType = FadeType.Out;
        if (gc.currentPuzzleName != null)
        {
            fade.color = WallGrid.BackgroundColorForId((BlockColor)(gc.currentChapterIndex - 1));
        }
        else
        {
            Music.instance.FadeOut(0.5f);

            if (gc.currentChapterIndex == -1)
            {
                fade.color = (gc.chapterToComplete == -2) ? MoonPearlMenuControl.BackgroundColor : MainMenuControl.BackgroundColor;
            }
            else
            {
                fade.color = Block.ColorForId((BlockColor)(gc.currentChapterIndex - 1));
            }
        }
        fade.onComplete = new CompleteFadeMethod(OnHideComplete);
    }

    /// <summary>
    /// Cancels every running tween and clears the wave and link caches before loading the next
    /// puzzle, or the menu when no puzzle name is set.
    /// </summary>
    private void OnHideComplete()
    {
        // Cancel any puzzle animations that aren't predictably done.

        LeanTween.cancelAll(false);

        HypnoWave.ClearCache();
        BlockLink.ClearCache();

        GameControl gc = GameControl.instance;
        if (gc.currentPuzzleName != null)
        {
            Application.LoadLevel(gc.currentPuzzleName);
        }
        else
        {
            Application.LoadLevel("Menu");
        }
    }

    // Draws the entire backbuffer wall in white with a custom shader
    // to get the crates to be highlighted based on proximity.
    private void BuildShadowMask()
    {
        shadowMask = WallMask.Generate(wallGrid, MetaCam.instance.sprites.resolution);
        Shader.SetGlobalTexture("_MaskTex", shadowMask);

        if (orientation == ScreenOrientation.LandscapeLeft)
        {
            Shader.SetGlobalFloat("_WorldWidth", 9.1f);
            Shader.SetGlobalFloat("_WorldHeight", 5.76f);
        }
        else
        {
            Shader.SetGlobalFloat("_WorldWidth", 5.76f);
            Shader.SetGlobalFloat("_WorldHeight", 9.1f);
        }
    }

    /// <summary>
    /// Replaces staticColliders with a fresh list that holds only wall colliders, so callers must
    /// add the block colliders afterwards, as UpdateOrientation does. A wall sprite gets a collider
    /// only when its name has '1' at character 1, 3, 4 or 6. The collider is offset by one cell, so
    /// wall cell (1, 1) lands at the origin.
    /// </summary>
    private void BuildBaseStaticColliders()
    {
        staticColliders = new List<BlockCollider>();

        for (int c = 0; c < wallGrid.colCount; ++c)
        {
            for (int r = 0; r < wallGrid.rowCount; ++r)
            {
                GameObject wallInstance = wallGrid[c, r];
                if (wallInstance != null)
                {
                    SpriteRenderer wallSprite = wallInstance.GetComponent<SpriteRenderer>();
                    if (wallSprite != null)
                    {
                        string spriteName = wallSprite.sprite.name;
                        if (spriteName[1] == '1' || spriteName[3] == '1' || spriteName[4] == '1' || spriteName[6] == '1')
                        {
                            BlockCollider collider = BlockCollider.WallCollider(spriteName);
                            if (collider != null)
                            {
                                collider.Translate(new Vector2((c - 1) * Block.Size.x, (r - 1) * Block.Size.y));

                                staticColliders.Add(collider);
                            }
                        }
                    }
                }
            }
        }
    }

    public void ShowMessage(MessageId messageId)
    {
        // MessageId.None shows nothing. The prefab is chosen by menu resolution, like the menu
        // bar.
        if (messageId != MessageId.None)
        {
            InGameMessage gui = (InGameMessage)Instantiate(MetaCam.PreferredMenuResolution > MenuResolution.r1x ? messagePrefab : messageHandheldPrefab);
            gui.messageId = messageId;
        }
    }

    void OnPostRender()
    {
        // Draw the entire background as a monochromatic matte to prepare to match crates.
        // Use a shader to blend the crates based on distance from the block instead of using the sprite.

        shadowCamera.RenderWithShader(shadowShader, null);
    }

    // User Input ///////////////////////////////////////////////////////////

    // Multitouch Physics

    void Update()
    {
        // Time

        if (interactive)
        {
            // Back button controls DevKitAndroid.

            if (Input.GetKeyDown(KeyCode.Escape))
            {
                // Chapter index 0 quits the application, and any other chapter returns to the
                // menu.
                if (GameControl.instance.currentChapterIndex == 0)
                {
                    Application.Quit();
                }
                else
                {
                    menuBar.GoToMenu(null);
                }
            }

            // Update play time.

            playTime += Time.deltaTime;
        }

        // Input

        if (Input.touchCount > 0)
        {
            // Assume mutitouch input with handhelds.

            foreach (Touch touch in Input.touches)
            {
                if (touch.phase == TouchPhase.Began)
                {
                    // Allow grabs in the down frame and make sure we don't start any grab on another UI element.
                    if (dragBlocks.Count == 0 && Button.CurrentControl == null)
                    {
                        Grab(touch.position, touch.fingerId);
                    }
                }
                else if (touch.phase == TouchPhase.Moved)
                {
                    Move(touch.position, touch.fingerId);
                }
                else if (touch.phase == TouchPhase.Ended)
                {
                    Drop(touch.fingerId);
                }
                else if (touch.phase == TouchPhase.Canceled)
                {
                    Drop(touch.fingerId);
                }
            }
        }
        else if (Input.mousePresent)
        {
            // Assume single mouse input on standalone builds.
            if (Input.GetMouseButtonDown(0))
            {
                Grab(Input.mousePosition, 0);
            }
            else if (Input.GetMouseButtonUp(0) || (!Input.GetMouseButton(0) && dragBlocks.Count > 0))
            {
                Drop(0);
            }
            else if (Input.GetMouseButton(0))
            {
                Move(Input.mousePosition, 0);
            }
        }
    }

    /// <summary>
    /// Each iteration has three phases. First, each dynamic block moves, and if it moved it is
    /// pushed out of every static collider. Second, every dynamic pair collides: twice when there
    /// are more than two dynamic colliders, once otherwise. Three colliders check (0,1), (0,2) and
    /// (1,2) in each sweep. Third, each block finishes its physics.
    /// </summary>
    void FixedUpdate()
    {
        // Skip collision processing if the puzzle doesn't have moving parts
        if (dynamicColliders.Count > 0)
        {
            // playerStart 0 runs the pair sweep for ii = 0 and 1, while playerStart 1 runs it only
            // for ii = 1.
            int playerStart = dynamicColliders.Count > 2 ? 0 : 1;

            // Iterate overcalculations to make appreciable movement per frame
            for (int iteration = 0; iteration < PhysicsIterations; iteration++)
            {
                // Step player and dynamic blocks against wall, then lock the walls
                int i = 0;
                while (i < dynamicColliders.Count)
                {
                    BlockCollider collider = dynamicColliders[i];
                    if (collider.block.Move())
                    {
                        foreach (BlockCollider staticCollider in staticColliders)
                        {
                            collider.StaticCollide(staticCollider);
                        }
                    }

                    // If the block finished and was removed, repeat this
                    // index, which will be the next item to move unless
                    // this was the last item.

                    if (i >= dynamicColliders.Count || dynamicColliders[i] != collider)
                    {
                        continue;
                    }

                    i++;
                }

                // Step dynamic blocks individually once each iteration to push
                // dynamic blocks around from walls, then lock the dynamics

                for (int ii = playerStart; ii < 2; ii++)
                {
                    int j = 1;
                    for (int k = 0; k < (dynamicColliders.Count - 1); k++)
                    {
                        for (int l = j; l < dynamicColliders.Count; l++)
                        {
                            dynamicColliders[k].Collide(dynamicColliders[l]);
                        }
                        j++;
                    }
                }

                // Finish move and remove the block if it drops

                int ni = 0;

                while (ni < dynamicColliders.Count)
                {
                    BlockCollider collider = dynamicColliders[ni];

                    // A false result does not advance ni. The loop therefore relies on that call
                    // having taken the collider out of the list, as MakeColliderStatic does, so
                    // the next collider moves into this index.
                    if (collider.block.FinishPhysics())
                    {
                        ni++;
                    }
                }
            }
        }
    }

    // Orientation Changes

    private IEnumerator WaitToReorientCoroutine()
    {
        while (dynamicColliders.Count > 0)
        {
            yield return null;
        }
        UpdateOrientation();
    }

    /// <summary>
    /// Handed to MetaCam in Start. Rotation is refused while blocks move or the intro is showing.
    /// </summary>
    public bool ShouldRotate()
    {
        return dynamicColliders.Count == 0 && !showing;
    }

    /// <summary>
    /// Acts only when MetaCam's orientation differs from the current one, and defers while blocks
    /// move. Glyph and pearl cells are rotated using the grid's column or row count, and the camera
    /// jumps to its fixed position. Walls, grid, glyph copies, shadow mask and wall colliders are
    /// then rebuilt, and every block is rotated and re-added as a static collider before one
    /// commit.
    /// </summary>
    private void UpdateOrientation()
    {
        if (MetaCam.instance.orientation != orientation)
        {
            // Wait for all blocks to land to switch orientation
            if (dynamicColliders.Count > 0)
            {
                StartCoroutine(WaitToReorientCoroutine());
                return;
            }

            orientation = MetaCam.instance.orientation;

            if (orientation == ScreenOrientation.LandscapeLeft)
            {
                foreach (Glyph glyph in floorGlyphs)
                {
                    glyph.cell = Util.RotateCellClockwise(glyph.cell, grid.colCount, 1);
                }
                if (moonPearl != null)
                {
                    pearlCell = Util.RotateCellClockwise(BlockGrid.CellAt(moonPearl.transform.localPosition), grid.colCount, 1);
                    moonPearl.transform.localPosition = new Vector3((pearlCell.c + 0.5f) * Block.Size.x, (pearlCell.r + 0.5f) * Block.Size.y, moonPearl.transform.localPosition.z);
                }
                if (solvedFireflies != null)
                {
                    solvedFireflies.transform.Rotate(new Vector3(0, 0, -90));
                }
                Camera.main.transform.localPosition = LandscapeCamPos;
            }
            else
            {
                foreach (Glyph glyph in floorGlyphs)
                {
                    glyph.cell = Util.RotateCellCounterClockwise(glyph.cell, grid.rowCount, 1);
                }
                if (moonPearl != null)
                {
                    pearlCell = Util.RotateCellCounterClockwise(BlockGrid.CellAt(moonPearl.transform.localPosition), grid.rowCount, 1);
                    moonPearl.transform.localPosition = new Vector3((pearlCell.c + 0.5f) * Block.Size.x, (pearlCell.r + 0.5f) * Block.Size.y, moonPearl.transform.localPosition.z);
                }
                if (solvedFireflies != null)
                {
                    solvedFireflies.transform.Rotate(new Vector3(0, 0, 90));
                }
                Camera.main.transform.localPosition = PortraitCamPos;
            }

            wallGrid.SetOrientation(orientation);
            grid.SetOrientation(orientation);

            if (solvedFireflies != null)
            {
                // The fireflies follow the camera's new position at the same 4.5-unit depth used
                // by ShowSolved.
                solvedFireflies.transform.localPosition = Camera.main.transform.localPosition + new Vector3(0, 0, 4.5f);
            }

            int index = 0;
            foreach (Glyph glyph in floorGlyphs)
            {
                Vector3 pos = new Vector3(Block.Size.x * (glyph.cell.c + 0.5f), Block.Size.y * (glyph.cell.r + 0.5f), glyph.transform.localPosition.z) ;
                floorGlyphs[index].transform.localPosition = pos;

                // Running tweens on a block glyph copy are cancelled and its alpha is set straight
                // to showAlpha. The copy is lifted by PerspHeight above the floor glyph, with
                // baseY kept at the floor position.
                if (blockGlyphs[index] != null)
                {
                    LeanTween.cancel(blockGlyphs[index].gameObject);
                    blockGlyphs[index].spriteRenderer.color = Util.SetAlpha(blockGlyphs[index].spriteRenderer.color, blockGlyphs[index].showAlpha);
                    blockGlyphs[index].transform.localPosition = new Vector3(pos.x, pos.y + Block.PerspHeight, blockGlyphs[index].transform.localPosition.z);
                    blockGlyphs[index].baseY = pos.y;
                }

                index++;
            }

            BuildShadowMask();
            BuildBaseStaticColliders();

            foreach (Block b in allBlocks)
            {
                // hypnoCount is reset before each block rejoins the grid, and the following commit
                // recomputes it.
                b.Rotate(orientation == ScreenOrientation.Portrait);
                b.hypnoCount = 0;

                grid.AddBlock(b);
                staticColliders.Add(b.blockCollider);
            }
            grid.CommitAdds(false);

            foreach (TrainJoint joint in trainJoints)
            {
                joint.UpdatePosition();
            }
        }
    }
}

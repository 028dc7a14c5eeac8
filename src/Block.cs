/*
 * Represents one puzzle piece whose footprint of up to 3x3 cells is decoded from a nine-character
 * shape string into a boolean grid, a list of outer edges and a BlockCollider. It also owns the
 * piece's visuals: the main sprite, shadows, lock bolts, crate divot, entangle overlay, sleep
 * overlay and hypno wave, all animated through LeanTween. Other code moves the piece by invoking
 * the swappable Move and FinishPhysics delegates; Snap switches them to snapping routines, and
 * FinishPhysicsSnap switches them back and reports to PuzzleController. When entangleMaster is
 * set, position, snapping and attach goal go through the master, so the whole group moves as one
 * transform. Start has to run before most members are used, because it creates the delegates and
 * lists and builds the shape.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class Block : MonoBehaviour {

  /// <summary>
  /// Size of one grid cell in world units; positions are cell index times these values, so column 3
  /// lies at x = 3 * 0.72 = 2.16.
  /// </summary>
  public static Vector2 Size = new Vector2(0.72f, 0.7f);
  /// <summary>
  /// Extra height added on top of rows when sprite size and effect centres are computed.
  /// </summary>
  public static float PerspHeight = 0.16f;
  /// <summary>
  /// Largest distance a dragged block moves in one Move call; MoveDragged uses 0.3 of it when other
  /// blocks are attached.
  /// </summary>
  public static float DragStep = 0.17f;
  /// <summary>
  /// Z value given to every shadow's local position in UpdateSprite.
  /// </summary>
  public static float ShadowZ = 9f;
  public static Color CrateColor = new Color(0.7529412f, 0.7490196f, 0.7921569f);
  public static Color DarkenColor = new Color(0.6f, 0.6f, 0.6f);
  /// <summary>
  /// Alpha of the entangle overlay while it is not shaking.
  /// </summary>
  public static float EntangleAlpha = 0.6f;
  public static Color HypnoEntangleColor = new Color(0.9f, 0.9f, 0.9f);
  /// <summary>
  /// Indexed by the integer value of BlockColor in ColorForId; any id outside 0..9 gives white.
  /// </summary>
  private static Color[] Colors = new Color[] {
    new Color(0f, 0.7137f, 0.8784f),       // Cyan
    new Color(0.949f, 0.2667f, 0.3686f),   // Red
    new Color(0.9294f, 0.4863f, 0f),       // Orange
    new Color(0.5725f, 0.2392f, 0.749f),   // Purple
    new Color(0f, 0.6745f, 0.6588f),       // Teal
    new Color(0.8f, 0.7412f, 0f),          // Gold
    new Color(0.102f, 0.5059f, 0.9098f),   // Blue
    new Color(0f, 0.549f, 0.2353f),        // Green
    new Color(0.3882f, 0.6863f, 0f),       // Lime
    new Color(1f, 0.5725f, 0.9608f)        // Pink
  };
  /// <summary>
  /// Animation frames picked by OnUpdateHypnoSprite: tween value 0 selects the first entry and 1
  /// the last, so 0.5 rounds to index 4.
  /// </summary>
  private static string[] hypnoAnim = new string[] { "Hypno-Block", "hypno-00", "hypno-01", "hypno-02", "hypno-03", "hypno-04", "hypno-05", "hypno-06", "hypno-07" };
  /// <summary>
  /// Offsets to the four axis neighbours (column -1, row -1, column +1, row +1), used by
  /// BuildEdges.
  /// </summary>
  private static Cell[] norms = new Cell[] { new Cell(-1, 0), new Cell(0, -1), new Cell(1, 0), new Cell(0, 1) };
  /// <summary>
  /// Squared distance; in MoveAttached a block farther than about 0.67 units from its attach goal
  /// detaches.
  /// </summary>
  public static float DetachDistSqThresh = 0.45f;

  // Scaling
  private Vector3 defaultScale = Vector3.one;
  /// <summary>
  /// -1 means no finger holds the block; the fingerId setter scales the sprite up or down on every
  /// change.
  /// </summary>
  protected int _fingerId = -1;

  // Block has a different move routine when dragged
  public BlockEventMethod draggedMoveMethod;

  // Block moves as an attached block
  public BlockEventMethod attachedMoveMethod;

  // Move via update
  public BlockEventMethod Move;

  // Called after physics, used to push block on top of wall edge
  public BlockEventMethod FinishPhysics;

  /// <summary>
  /// Subtracted from the sprite's y to get its z in UpdateSpriteDepth; ScaleUp sets it to 0.58 and
  /// ScaleDown to 0.
  /// </summary>
  protected float zOffset;
  private Transform _transform;
  private Transform _spriteTransform;

  // Is on active caterpillar
  public bool isActiveTrainSegment;

  // Objects
  private List<GameObject> bolts;
  /// <summary>
  /// Child objects named "shadow"; UpdateSprite reuses them, clones shadows[0] for extras and
  /// destroys leftovers.
  /// </summary>
  private List<GameObject> shadows;
  private GameObject _spriteObject;
  private SpriteRenderer _spriteRenderer;
  private BlockSprite _blockSprite;
  private GameObject _divotObject;
  /// <summary>
  /// LeanTween unique id of the running divot fade, kept so the fingerId setter can cancel it.
  /// </summary>
  private int divotAlphaId;
  private SpriteRenderer _divotRenderer;

  // Type/color/stickiness
  [SerializeField]
  protected BlockColor _colorId;
  [SerializeField]
  private BlockType _typeId;
  [SerializeField]
  private bool _isSticky;
  [SerializeField]
  private bool _isLocked;

  // Entanglement
  [SerializeField]
  private string _shapeString = "000000000";
  [SerializeField]
  private Entangle _entangleId = Entangle.None;
  private GameObject _entangleObject;
  private SpriteRenderer _entangleSprite;
  /// <summary>
  /// Rest position of the entangle overlay, saved before the shake loop and restored when it stops.
  /// </summary>
  private Vector3 shakeEPos;
  /// <summary>
  /// When set, its transform, snapping flag, attach goal and attached list are used in place of
  /// this block's own.
  /// </summary>
  public EntanglementMaster entangleMaster;
  private bool _isEntangled;

  // Collision boxes
  public BlockCollider blockCollider;
  /// <summary>
  /// One entry per side of a filled cell that faces an empty cell or the grid border; built in
  /// BuildEdges.
  /// </summary>
  public BlockEdge[] edges;
  /// <summary>
  /// Indexed [column, row]; its size comes from the shape string and swaps on Rotate.
  /// </summary>
  public bool[,] grid;

  // Link
  private bool _linked;
  /// <summary>
  /// Unique id of the current link colour tween, so SetLinked can cancel it.
  /// </summary>
  private int linkTweenId;

  // Movement
  public Vector3 moveOffset = Vector3.zero;
  /// <summary>
  /// Target position in the master transform's local space, used by the drag, stepped and snap
  /// routines.
  /// </summary>
  public Vector3 dragGoal;
  private bool _isSnapping;
  public bool isWaking;

  // Sticky
  private Block _attachGoal;
  /// <summary>
  /// Created on first use through attachedBlocks; entangled blocks use the master's list.
  /// </summary>
  private List<Block> _attachedBlocks;
  public List<StickyGoo> goos;

  // Sleeping
  private GameObject _sleepObject;
  private BlockSprite _sleepSprite;
  public HypnoWave hypnoWave;
  private int hypnoAnimId;
  /// <summary>
  /// Last hypno frame value, so a new tween starts from where the previous one stopped.
  /// </summary>
  private float hypnoAnimVal;
  /// <summary>
  /// Only created in Start for blocks with a colour; null for colourless blocks.
  /// </summary>
  protected List<Block> _adjacentBlocks;
  protected int _hypnoCount;
  protected bool _hypnoed;
  [SerializeField]
  protected bool _sleeping;
  /// <summary>
  /// Unique id of the current sleep overlay tween; -1 after OnCompleteWake.
  /// </summary>
  private int sleepId;

  // Shake
  private Vector3 shakePos;

  // Stepping
  public Vector3 stepStart;
  public Vector3 stepEnd;
  public Vector3 stepNorm = Vector3.zero;
  public bool isStepping;
  public Cell stepCell;

  /// <summary>
  /// Hides Component.transform with a cached lookup.
  /// </summary>
  public new Transform transform {
    get {
      if (_transform == null) {
        _transform = GetComponent<Transform>();
      }
      return _transform;
    }
  }

  public Transform spriteTransform {
    get {
      if (_spriteTransform == null) {
        _spriteTransform = spriteObject.transform;
      }
      return _spriteTransform;
    }
  }

  /// <summary>
  /// Enlarges the sprite by 0.04 units in width and height for a held block; for one cell, baseSize
  /// is (0.72, 0.86), so x scale is 0.76 / 0.72 ≈ 1.056 and y scale is 0.90 / 0.86 times
  /// defaultScale.y.
  /// </summary>
  public virtual void ScaleUp() {
    Vector2 baseSize = new Vector2(Block.Size.x * colCount, Block.Size.y * rowCount + Block.PerspHeight);
    Vector3 upScale = new Vector3( (baseSize.x + 0.04f) / baseSize.x, (baseSize.y + 0.04f) / baseSize.y * defaultScale.y, 1f);
    // Shifts back by half of the 0.04 growth on each axis.
    spriteTransform.Translate(-0.02f, -0.02f, 0f);
    spriteTransform.localScale = upScale;
    zOffset = 0.58f;
    if (blockSprite != null) {
      blockSprite.FlattenCells();
    }
    // Depth is refreshed at once because zOffset just changed.
    UpdateSpriteDepth();
  }

  /// <summary>
  /// Restores the resting sprite: local x and y go to zero and local z is set from the sprite's
  /// world y, the same depth rule as UpdateSpriteDepth with zOffset 0.
  /// </summary>
  public virtual void ScaleDown() {
    Vector3 pos = new Vector3(0f, 0f, spriteTransform.position.y);
    spriteTransform.localPosition = pos;
    spriteTransform.localScale = defaultScale;
    zOffset = 0f;
    if (blockSprite != null) {
      blockSprite.StepCells();
    }
  }

  /// <summary>
  /// Tells whether a tutorial message matches this block's trait; unmatched message ids return
  /// false.
  /// </summary>
  public bool IsAssociatedWithMessage(MessageId messageId) {
    switch (messageId) {
    case MessageId.TutorialLocked:
      return isLocked;
    case MessageId.TutorialEntangled:
      return entangleId != Entangle.None;
    case MessageId.TutorialSleeping:
      return isSleeping;
    case MessageId.TutorialSticky:
      return isSticky;
    case MessageId.TutorialCaterpillar:
      return typeId == BlockType.Train;
    case MessageId.TutorialHypno:
      return typeId == BlockType.Hypno;
    case MessageId.TutorialFlip:
      return typeId == BlockType.Flip;
    default:
      return false;
    }
  }

  /// <summary>
  /// Entrance animation: a random extra delay of up to 0.4 s spreads blocks out, and _isSnapping
  /// stays true until the pop ends, which makes isAnimating block grabbing.
  /// </summary>
  public virtual void Show(float baseDelay) {
    _isSnapping = true;
    float delay = baseDelay + UnityEngine.Random.value * 0.4f;
    float duration = 0.1f;
    float popDuration = 0.2f;
    // Old block pop
    Vector2 baseSize = new Vector2(Block.Size.x * colCount, Block.Size.y * rowCount + Block.PerspHeight);
    // Starts 0.14 units larger than rest and shrinks back over popDuration.
    Vector3 upScale = new Vector3( (baseSize.x + 0.14f) / baseSize.x, (baseSize.y + 0.14f) / baseSize.y * defaultScale.y, 1f);
    Vector3 restPosition = spriteTransform.localPosition;
    // Offsets by half the 0.14 growth and 0.2 in z so the enlarged sprite settles onto its rest
    // position.
    spriteTransform.localPosition += new Vector3(-0.07f, -0.07f, -0.2f);
    spriteTransform.localScale = upScale;
    LeanTween.scale(spriteObject, defaultScale, popDuration).setDelay(delay);
    LeanTween.moveLocal(spriteObject, restPosition, popDuration).setDelay(delay).setOnComplete(OnCompleteShow);
    // Show sprite
    if (blockSprite != null) {
      blockSprite.color = blockSprite.color.ClearAlpha();
      blockSprite.AnimateAlpha(1f, duration).setDelay(delay);
    }
    // Show hypno
    if (_typeId == BlockType.Hypno) {
      SpriteRenderer marker = spriteObject.GetComponent<SpriteRenderer>();
      if (marker != null) {
        marker.color = marker.color.ClearAlpha();
        LeanTween.alpha(spriteObject, 1f, duration).setDelay(delay);
      }
    }
    // Show flip
    if (_typeId == BlockType.Flip) {
      // Assumes any Flip-typed block is a FlipBlock; the cast throws otherwise.
      FlipBlock flipThis = (FlipBlock)this;
      flipThis.flipObject.SetActive(false);
      LeanTween.value(flipThis.flipObject, flipThis.OnUpdateActiveAnim, 0f, 1f, duration).setDelay(delay).setOnComplete(flipThis.OnCompleteActive);
    }
    // Show crate divot
    if (_typeId == BlockType.Crate) {
      divotRenderer.color = divotRenderer.color.ClearAlpha();
      LeanTween.alpha(divotObject, 0.5f, duration).setDelay(delay);
    }
    // Show Shadows
    foreach (GameObject shadow in shadows) {
      float shadowDelay = delay + duration;
      SpriteRenderer shadowSprite = shadow.GetComponent<SpriteRenderer>();
      float shadowAlpha = shadowSprite.color.a;
      shadowSprite.color = shadowSprite.color.ClearAlpha();
      LeanTween.alpha(shadow, shadowAlpha, 0.1f).setDelay(shadowDelay);
      Vector3 shadowPos = shadow.transform.localPosition;
      float shadowGoal = shadowPos.y;
      shadowPos.y += 0.32f;
      shadow.transform.localPosition = shadowPos;
      LeanTween.moveLocalY(shadow, shadowGoal, 0.15f).setDelay(shadowDelay);
    }
    // Show bolts
    if (_isLocked) {
      // Bolts appear one after another, 0.1 s apart and starting 0.2 s after the block, each
      // shrinking from 2.5x to normal size.
      float boltDelay = delay + 0.2f;
      foreach (GameObject bolt in bolts) {
        SpriteRenderer boltSprite = bolt.GetComponent<SpriteRenderer>();
        boltSprite.color = boltSprite.color.ClearAlpha();
        LeanTween.alpha(bolt, 1f, 0.05f).setDelay(boltDelay);
        bolt.transform.localScale = Vector3.one * 2.5f;
        LeanTween.scale(bolt, Vector3.one, 0.3f).setDelay(boltDelay);
        boltDelay += 0.1f;
      }
    }
    // Show Entangle
    if (entangleId != Entangle.None) {
      entangleSprite.color = entangleSprite.color.ClearAlpha();
      LeanTween.alpha(entangleObject, EntangleAlpha, duration).setDelay(delay);
    }
    // Show sleep
    if (sleepObject != null) {
      float sleepGoal = sleepSprite.color.a;
      sleepSprite.color = sleepSprite.color.ClearAlpha();
      sleepSprite.AnimateAlpha(sleepGoal, duration).setDelay(delay).setOnComplete(OnStartSleepComplete);
    }
  }

  /// <summary>
  /// Ends the snapping state set at the start of Show.
  /// </summary>
  private void OnCompleteShow() {
    _isSnapping = false;
  }

  ////////////////
  // PROPERTIES //
  ////////////////

  public int fingerId {
    get { return _fingerId; }
    set
    {
      // Releasing (-1) shrinks the sprite and fades the crate divot to 0.5 over 1 s; grabbing
      // enlarges it and makes the divot fully opaque at once, cancelling any running fade first so
      // it cannot overwrite that alpha.
      _fingerId = value;
      if (_fingerId == -1) {
        ScaleDown();
        if (_typeId == BlockType.Crate) {
          if (LeanTween.isTweening(divotAlphaId)) {
            LeanTween.cancel(divotObject, divotAlphaId);
          }
          divotAlphaId = LeanTween.alpha(divotObject, 0.5f, 1f).setEase(LeanTweenType.easeOutQuad).uniqueId;
        }
      } else {
        ScaleUp();
        if (_typeId == BlockType.Crate) {
          if (LeanTween.isTweening(divotAlphaId)) {
            LeanTween.cancel(divotObject, divotAlphaId);
            divotAlphaId = 0;
          }
          divotRenderer.color = divotRenderer.color.SetAlpha(1f);
        }
      }
    }
  }

  /// <summary>
  /// Child object named "block"; the sprite, divot, entangle and sleep lookups all go through it.
  /// </summary>
  public GameObject spriteObject {
    get {
      if (_spriteObject == null) {
        _spriteObject = gameObject.GetChildWithName("block");
      }
      return _spriteObject;
    }
  }

  public SpriteRenderer spriteRenderer {
    get {
      if (_spriteRenderer == null) {
        _spriteRenderer = spriteObject != null ? spriteObject.GetComponent<SpriteRenderer>() : null;
      }
      return _spriteRenderer;
    }
  }

  public BlockSprite blockSprite {
    get {
      if (_blockSprite == null) {
        _blockSprite = spriteObject.GetComponent<BlockSprite>();
      }
      return _blockSprite;
    }
  }

  public GameObject divotObject {
    get {
      if (_divotObject == null) {
        // The divot is taken to be the first child of the sprite transform.
        _divotObject = spriteTransform.GetChild(0).gameObject;
      }
      return _divotObject;
    }
  }

  public SpriteRenderer divotRenderer {
    get {
      if (_divotRenderer == null) {
        _divotRenderer = divotObject != null ? divotObject.GetComponent<SpriteRenderer>() : null;
      }
      return _divotRenderer;
    }
  }

  /// <summary>
  /// Crates and hypno blocks always get BlockColor.None whatever value is passed; lock bolts
  /// (children named "lock_bolt") take the new colour, and the entangle overlay takes it at
  /// EntangleAlpha.
  /// </summary>
  public void ForceColorId(BlockColor value) {
    if (_typeId == BlockType.Crate || _typeId == BlockType.Hypno) {
      _colorId = BlockColor.None;
    } else {
      _colorId = value;
    }
    Color color = ColorForId(_colorId);
    SetColor(color);
    // Update bolts
    if (isLocked) {
      for (int i = 0; i < transform.childCount; i++) {
        GameObject child = transform.GetChild(i).gameObject;
        if (child.name == "lock_bolt") {
          SpriteRenderer boltSprite = child.GetComponent<SpriteRenderer>();
          boltSprite.color = color;
        }
      }
    }
    // Update entangle
    if (entangleId != Entangle.None) {
      color.a = EntangleAlpha;
      entangleSprite.color = color;
    }
  }

  public virtual BlockColor colorId {
    get { return _colorId; }
    // Only acts when the value changes; ForceColorId applies a colour without that check.
    set {
      if (_colorId != value) {
        ForceColorId(value);
      }
    }
  }

  public string shapeString {
    get { return _shapeString; }
    set {
      // Ignores unchanged values and any value not exactly nine characters long; it redraws the
      // sprite only, so Rotate replaces grid itself and calls RebuildCollider.
      if (_shapeString != value && value.Length == 9) {
        _shapeString = value;
        UpdateSprite(false);
      }
    }
  }

  /// <summary>
  /// Chooses the sprite code from type and shape, names the GameObject after it, and rebuilds
  /// shadows; hypno and flip blocks return before any of this.
  /// </summary>
  public void UpdateSprite(bool forceSprite) {
    if (_typeId == BlockType.Hypno || _typeId == BlockType.Flip) {
      return;
    }

    string prefix = "rg";
    if (_typeId == BlockType.Crate) {
      prefix = "cr";
    }
    // Sticky overrides the crate prefix, so a sticky crate uses "st".
    if (_isSticky) {
      prefix = "st";
    }
    if (_typeId == BlockType.Train) {
      TrainBlock train = (TrainBlock)this;
      // A train segment that is neither a head nor its head's other head uses the "cs" prefix.
      if (!train.isHead && train != train.head.otherHead) {
        prefix = "cs";
      }
    }
    string code =  prefix + _shapeString;
    gameObject.name = code;

    // Update sprite
    Spritesheet spritesheet = MetaCam.instance.sprites;
    if (_typeId == BlockType.Crate) {
      divotRenderer.sprite = spritesheet.GetSpriteByName("dv" + _shapeString);
    }
    // forceSprite calls ForceBlockName; otherwise blockName is set as a property.
    if (forceSprite) {
      blockSprite.ForceBlockName(code);
      if (sleepObject != null) {
        sleepSprite.ForceBlockName("sle" + _shapeString);
      }
    } else {
      blockSprite.blockName = code;
      if (sleepObject != null) {
        sleepSprite.blockName = "sle" + _shapeString;
      }
    }

    // Update shadows
    int shadowIndex = 0;
    for (int c = 0; c < colCount; c++) {
      for (int r = 0; r < rowCount; r++) {
        // Cannot put the shadow at this r
        if (!grid[c, r]) {
          continue;
        }
        // Cell above has shadow
        if (r != 0 && grid[c, r - 1]) {
          continue;
        }
        // Shadow needed
        // Get shadow object
        GameObject shadow;
        if (shadowIndex < shadows.Count) {
          shadow = shadows[shadowIndex];
          shadowIndex++;
        } else {
          // When more shadows are needed than exist, shadows[0] is cloned, so at least one shadow
          // child must exist.
          shadow = (GameObject)Instantiate(shadows[0]);
          shadow.transform.parent = transform;
          shadows.Add(shadow);
          shadowIndex++;
        }
        // Compute sprite name
        string name = "sh";
        // A "1" marks an open side: for shape "110000000" the left cell gets "sh10" and the right
        // cell "sh01".
        name += (c == 0 || !grid[c - 1, r]) ? "1" : "0";
        name += (c == colCount - 1 || !grid[c + 1, r]) ? "1" : "0";
        // Position
        shadow.transform.localPosition = new Vector3(c * Block.Size.x, r * Block.Size.y - 0.32f, ShadowZ);
        // Update sprite
        shadow.GetComponent<SpriteRenderer>().sprite = spritesheet.GetSpriteByName(name);
      }
    }
    // Destroy extra shadows
    while (shadowIndex < shadows.Count) {
      Destroy(shadows[shadowIndex]);
      shadows.RemoveAt(shadowIndex);
    }
  }

  /// <summary>
  /// Turns the grid by 90 degrees, moves bolts and entangle overlay with it, maps the board cell
  /// through Util and places the block at that cell.
  /// </summary>
  public virtual void Rotate(bool counter) {
    Cell oldSize = new Cell(colCount, rowCount);
    Vector3 pos = transform.position;
    Cell oldPos = BlockGrid.ClosestCell(pos);
    string oldShapeString = shapeString;
    Cell newPos;
    if (counter) {
      grid = grid.RotateCounterClockwise();
      if (_isLocked || _entangleId != Entangle.None) {
        RotateEffects(90f, oldSize);
      }
      newPos = Util.RotateCellCounterClockwise(oldPos, 8, colCount);
    } else {
      grid = grid.RotateClockwise();
      if (_isLocked || _entangleId != Entangle.None) {
        RotateEffects(-90f, oldSize);
      }
      newPos = Util.RotateCellClockwise(oldPos, 8, rowCount);
    }
    // Redraws only if the shape string changed; a rotated square shape leaves it equal.
    shapeString = Util.GetShapeString(grid); // Sprite
    transform.position = new Vector3(newPos.c * Block.Size.x, newPos.r * Block.Size.y, 0f);
    stepCell = newPos;
    // Adjust hypno position
    if (hypnoWave != null) {
      hypnoWave.transform.localPosition = transform.position + new Vector3(Block.Size.x * 0.5f, Block.Size.y * 0.5f + Block.PerspHeight, -1f);
    }
    UpdateSpriteDepth();
    // A changed shape needs new edges and a new collider; an unchanged one only moves the collider
    // by the position delta.
    if (oldShapeString != shapeString) {
      RebuildCollider();
    } else if (blockCollider != null) {
      blockCollider.Translate(transform.position - pos); // Update collider for position without rebuilding
    }
  }

  /// <summary>
  /// Rotates bolts and entangle overlay around the old shape centre, resets their rotation so they
  /// stay upright, then shifts them by the centre change; a 3x1 to 1x3 turn moves the centre from
  /// (1.08, 0.51) to (0.36, 1.21), a shift of (-0.72, 0.70).
  /// </summary>
  protected void RotateEffects(float angle, Cell oldSize) {
    Vector3 old = transform.position + new Vector3(Block.Size.x * oldSize.c * 0.5f, Block.Size.y * oldSize.r * 0.5f + Block.PerspHeight, 0f);
    Vector3 current = transform.position + new Vector3(Block.Size.x * colCount * 0.5f, Block.Size.y * rowCount * 0.5f + Block.PerspHeight, 0f);
    Vector3 diff = current - old;
    if (_isLocked) {
      foreach (GameObject bolt in bolts) {
        bolt.transform.RotateAround(old, Vector3.forward, angle);
        bolt.transform.localRotation = Quaternion.identity;
        bolt.transform.Translate(diff);
      }
    }
    if (entangleId != Entangle.None) {
      entangleObject.transform.RotateAround(old, Vector3.forward, angle);
      entangleObject.transform.localRotation = Quaternion.identity;
      entangleObject.transform.Translate(diff);
    }
  }

  /// <summary>
  /// Rebuilds edges and collider from the current grid; the collider follows masterTransform so an
  /// entangled group moves it together.
  /// </summary>
  private void RebuildCollider() {
    // Update edges and collider
    BuildEdges();
    blockCollider = new BlockCollider(grid);
    blockCollider.block = this;
    blockCollider.transform = masterTransform;
    blockCollider.Translate(transform.position);
  }

  public BlockType typeId {
    get { return _typeId; }
  }

  public bool isSticky {
    get { return _isSticky; }
  }

  public bool isLocked {
    get { return _isLocked; }
  }

  public GameObject entangleObject {
    get {
      if (_entangleObject == null) {
        _entangleObject = spriteObject.GetChildWithName("entangle");
      }
      return _entangleObject;
    }
  }

  public SpriteRenderer entangleSprite {
    get {
      if (_entangleSprite == null) {
        _entangleSprite = entangleObject.GetComponent<SpriteRenderer>();
      }
      return _entangleSprite;
    }
  }

  public Entangle entangleId {
    get { return _entangleId; }
  }

  public bool isEntangled {
    get { return _isEntangled; }
    // Entangling cancels overlay tweens, saves its position, turns it white and starts an endless
    // shake; releasing restores position and the overlay colour, darkened when the crate or hypno
    // sprite is currently darkened (red below 1).
    set {
      if (_isEntangled != value) {
        _isEntangled = value;
        if (_isEntangled) {
          LeanTween.cancel(entangleObject);
          shakeEPos = entangleObject.transform.localPosition;
          Color c = Color.white;
          // A colourless flip block keeps its overlay invisible.
          c.a = colorId == BlockColor.None && typeId == BlockType.Flip ? 0 : EntangleAlpha;
          entangleSprite.color = c;
          LeanTween.value(entangleObject, OnUpdateEShake, 0f, 1f, 1f).setRepeat(-1);
        } else {
          LeanTween.cancel(entangleObject);
          entangleObject.transform.localPosition = shakeEPos;
          Color c = GetEntangleColor();
          if (typeId == BlockType.Crate && blockSprite.color.r < 1f) {
            c *= DarkenColor;
          }
          if (typeId == BlockType.Hypno && spriteRenderer.color.r < 1f) {
            c *= DarkenColor;
          }
          c.a = colorId == BlockColor.None && typeId == BlockType.Flip ? 0 : EntangleAlpha;
          entangleSprite.color = c;
        }
      }
    }
  }

  /// <summary>
  /// Runs on every tween update and ignores the value: jitters the overlay by up to 0.01 and sets
  /// alpha between 0.3 and 0.33.
  /// </summary>
  private void OnUpdateEShake(float value) {
    entangleObject.transform.localPosition = shakeEPos + new Vector3(UnityEngine.Random.Range(-0.01f, 0.01f), UnityEngine.Random.Range(-0.01f, 0.01f));
    Color c = entangleSprite.color;
    c.a = colorId == BlockColor.None && typeId == BlockType.Flip ? 0 : 0.3f + UnityEngine.Random.Range(0f, 0.03f);
    entangleSprite.color = c;
  }

  public Transform masterTransform {
    get { return entangleMaster != null ? entangleMaster.transform : transform; }
  }

  /// <summary>
  /// Linear search; returns null when no edge has that cell and normal.
  /// </summary>
  public BlockEdge GetEdge(Cell cell, Cell normal) {
    foreach (BlockEdge edge in edges) {
      if (edge.cell == cell && edge.normal == normal) {
        return edge;
      }
    }
    return null;
  }

  public bool this[int c, int r] {
    get { return grid[c, r]; }
  }

  /// <summary>
  /// Out-of-range cells count as empty, so BuildEdges treats the grid border as open.
  /// </summary>
  public bool GetGrid(Cell cell) {
    int cols = grid.GetLength(0);
    int rows = grid.GetLength(1);
    if (cell.c >= 0 && cell.c < cols && cell.r >= 0 && cell.r < rows) {
      return grid[cell.c, cell.r];
    }
    return false;
  }

  public int colCount {
    get { return grid.GetLength(0); }
  }

  public int rowCount {
    get { return grid.GetLength(1); }
  }

  public bool isLinked {
    get { return _linked; }
  }

  /// <summary>
  /// Linking tweens the colour over 2 s to 30% toward white, then OnCompleteLinkIn starts a pulse;
  /// unlinking only tweens back to the base colour over 0.8 s if a link tween is still running.
  /// </summary>
  public void SetLinked(bool linked) {
    if (_linked != linked) {
      _linked = linked;
      if (_linked) {
        if (LeanTween.isTweening(linkTweenId)) {
          LeanTween.cancel(spriteObject, linkTweenId);
        }
        Action<Color> colorAction = GetColorUpdateAction();
        linkTweenId = LeanTween.value(spriteObject, colorAction, GetColor(), Color.Lerp(Block.ColorForId(_colorId), Color.white, 0.3f), 2f).setEase(LeanTweenType.easeInOutQuad).setOnComplete(OnCompleteLinkIn).uniqueId;
      } else if (LeanTween.isTweening(linkTweenId)) {
        LeanTween.cancel(spriteObject, linkTweenId);
        Action<Color> colorAction = GetColorUpdateAction();
        linkTweenId = LeanTween.value(spriteObject, colorAction, GetColor(), ColorForId(_colorId), 0.8f).setEase(LeanTweenType.easeInQuad).uniqueId;
      }
    }
  }

  /// <summary>
  /// Pulses every 2.5 s between the lightened and the base colour, repeating until cancelled;
  /// nothing starts if the block was unlinked during the first tween.
  /// </summary>
  private void OnCompleteLinkIn() {
    if (_linked) {
      Color color = ColorForId(_colorId);
      Color white = Color.Lerp(color, Color.white, 0.3f);
      Action<Color> colorAction = GetColorUpdateAction();
      linkTweenId = LeanTween.value(spriteObject, colorAction, white, color, 2.5f).setRepeat(-1).setLoopPingPong().setEase(LeanTweenType.easeInOutQuad).uniqueId;
    }
  }

  public static Color ColorForId(BlockColor id) {
    if ((int)id > -1 && (int)id < Colors.Length) {
      return Colors[(int)id];
    } else {
      return Color.white;
    }
  }

  public virtual Action<Color> GetColorUpdateAction() {
    return blockSprite.OnUpdateColor;
  }

  public virtual void SetColor(Color color) {
    blockSprite.color = color;
  }

  public virtual Color GetColor() {
    // Falls back to CrateColor when no BlockSprite is present.
    return blockSprite == null ? CrateColor : blockSprite.color;
  }

  public Color GetEntangleColor() {
    if (_typeId == BlockType.Hypno) {
      return HypnoEntangleColor;
    } else if (_typeId == BlockType.Crate) {
      return CrateColor;
    } else {
      return Block.ColorForId(colorId);
    }
  }

  /// <summary>
  /// Read and written on the master when entangled, so all members share one snapping flag.
  /// </summary>
  public bool isSnapping {
    get { return entangleMaster != null ? entangleMaster.isSnapping : _isSnapping; }
    set {
      if (entangleMaster != null) {
        entangleMaster.isSnapping = value;
      } else {
        _isSnapping = value;
      }
    }
  }

  public bool isAnimating {
    get { return isSnapping || isWaking; }
  }

  /// <summary>
  /// True while held, entangled, attached or an active train segment; OnCompleteWake adds the block
  /// to the grid only when this is false.
  /// </summary>
  public bool isDynamic {
    get { return _fingerId != -1 || _isEntangled || isAttached || isActiveTrainSegment; }
  }

  public virtual bool isGrabable {
    get { return fingerId == -1 && !isAnimating && !isEntangled && !_isLocked && !isAttached &&
          !_isSticky && !isSleeping && !isMasterSleeping; }
  }

  /// <summary>
  /// Unlike isGrabable, sticky blocks and blocks whose master sleeps can still be attached.
  /// </summary>
  public virtual bool isAttachable {
    get { return fingerId == -1 && !isAnimating && !isEntangled && !_isLocked && !isAttached &&
          !isSleeping; }
  }

  public virtual bool isLinkable {
    get { return !isAnimating && !_hypnoed && _hypnoCount == 0 && !isSleeping && !isDynamic; }
  }

  /// <summary>
  /// Needs at least one side sticky, the other attachable and awake, and no existing attachment in
  /// either direction.
  /// </summary>
  public virtual bool CanAttach(Block other) {
    return (other.isSticky || isSticky) && other.isAttachable && !other.isMasterSleeping &&
           !other.isWaking && !other.attachedBlocks.Contains(this) && !attachedBlocks.Contains(other);
  }

  /// <summary>
  /// An unentangled block drops itself; an entangled one drops only while the master is entangled,
  /// clearing the master flag and then each still-entangled member before dropping it.
  /// </summary>
  public virtual void Drop() {
    if (entangleId == Entangle.None) {
      PuzzleController.instance.DropHelper(this);
    } else if (entangleMaster.isEntangled) {
      entangleMaster.isEntangled = false;
      foreach (Block block in entangleMaster.blocks) {
        if (block.isEntangled) {
          block.isEntangled = false;
          PuzzleController.instance.DropHelper(block);
        }
      }
    }
  }

  public Block attachGoal {
    get { return entangleMaster != null ? entangleMaster.attachGoal : _attachGoal; }
    // Setting a goal switches Move to the attached routine; clearing it marks every goo to break
    // on its own and leaves Move unchanged.
    set {
      if (entangleMaster != null) {
        entangleMaster.attachGoal = value;
      } else {
        _attachGoal = value;
      }
      if (attachGoal != null) {
        Move = attachedMoveMethod;
      } else {
        foreach (StickyGoo goo in goos) {
          goo.autobreak = true;
        }
      }
    }
  }

  public bool isAttached {
    get { return attachGoal != null; }
  }

  public List<Block> attachedBlocks {
    get {
      if (_entangleId != Entangle.None) {
        return entangleMaster.attachedBlocks;
      }
      if (_attachedBlocks == null) {
        _attachedBlocks = new List<Block>();
      }
      return _attachedBlocks;
    }
  }

  public GameObject sleepObject {
    get {
      if (_sleepObject == null) {
        _sleepObject = spriteObject.GetChildWithName("sleep");
      }
      return _sleepObject;
    }
  }

  public BlockSprite sleepSprite {
    get {
      if (_sleepSprite == null) {
        _sleepSprite = sleepObject.GetComponent<BlockSprite>();
      }
      return _sleepSprite;
    }
  }

  /// <summary>
  /// Loads the "Sleep/sle" prefab for the current shape, parents it under the sprite and places it
  /// 0.2 units in front, plus one row height more for flip blocks.
  /// </summary>
  private GameObject CreateSleepObject(float alpha) {
    string name = "sle" + _shapeString;
    GameObject sleepObj = (GameObject)Instantiate(Resources.Load<GameObject>("Sleep/" + name));
    sleepObj.name = "sleep";
    BlockSprite sprite = sleepObj.GetComponent<BlockSprite>();
    sprite.color = new Color(1f, 1f, 1f, alpha);
    sleepObj.transform.parent = spriteTransform;
    sleepObj.transform.position = spriteTransform.position + new Vector3(0f, 0f, _typeId == BlockType.Flip ? -Block.Size.y - 0.2f : -0.2f);
    _sleepObject = sleepObj;
    return _sleepObject;
  }

  /// <summary>
  /// Only acts when no wave is showing; unlocked blocks animate their hypno frames toward value 0,
  /// and a pooled wave is placed at the block's centre raised by PerspHeight, at z -1.
  /// </summary>
  public void ShowHypnoWave() {
    if (hypnoWave == null) {
      if (!isLocked) {
        if (LeanTween.isTweening(hypnoAnimId)) {
          LeanTween.cancel(spriteObject, hypnoAnimId);
        }
        hypnoAnimId = LeanTween.value(spriteObject, OnUpdateHypnoSprite, hypnoAnimVal, 0f, 0.2f).uniqueId;
      }
      hypnoWave = HypnoWave.UnusedHypnoWave();
      hypnoWave.transform.localPosition = transform.position + new Vector3(Block.Size.x * 0.5f, Block.Size.y * 0.5f + Block.PerspHeight, -1f);
      hypnoWave.Show();
    }
  }

  /// <summary>
  /// Runs the frames back toward value 1 and returns the wave; hypnoWave must be set.
  /// </summary>
  public void HideHypnoWave() {
    if (!isLocked) {
      if (LeanTween.isTweening(hypnoAnimId)) {
        LeanTween.cancel(spriteObject, hypnoAnimId);
      }
      hypnoAnimId = LeanTween.value(spriteObject, OnUpdateHypnoSprite, hypnoAnimVal, 1f, 0.2f).uniqueId;
    }
    hypnoWave.Hide();
    hypnoWave = null;
  }

  private void OnUpdateHypnoSprite(float value) {
    hypnoAnimVal = value;
    // Maps 0..1 onto the nine frames, rounding to the nearest index.
    int index = Mathf.RoundToInt(value * (hypnoAnim.Length - 1));
    spriteRenderer.sprite = MetaCam.instance.sprites.GetSpriteByName(hypnoAnim[index]);
  }

  /// <summary>
  /// Returns false for a duplicate; _adjacentBlocks is only created for coloured blocks.
  /// </summary>
  public virtual bool AddAdjacentBlock(Block other) {
    if (!_adjacentBlocks.Contains(other)) {
      _adjacentBlocks.Add(other);
      return true;
    }
    return false;
  }

  public virtual bool RemoveAdjacentBlock(Block other) {
    if (_adjacentBlocks.Contains(other)) {
      _adjacentBlocks.Remove(other);
      return true;
    }
    return false;
  }

  public int adjacentCount {
    get { return _adjacentBlocks.Count; }
  }

  /// <summary>
  /// True if any neighbour is neither hypnotised (count 0) nor sleeping.
  /// </summary>
  public bool hasAdjacentThatCanWake {
    get {
      foreach (Block block in _adjacentBlocks) {
        if (block.hypnoCount == 0 && !block.isSleeping) {
          return true;
        }
      }
      return false;
    }
  }

  public virtual void ClearAdjacentBlocks() {
    if (_adjacentBlocks != null) {
      _adjacentBlocks.Clear();
    }
  }

  public virtual int hypnoCount {
    get { return _hypnoCount; }
    set { _hypnoCount = value; }
  }

  public bool isHypnoed {
    get { return _hypnoed; }
  }

  public virtual bool Hypnotize() {
    return Hypnotize(0f);
  }

  /// <summary>
  /// Returns false if already hypnotised; otherwise clears sleep flags, makes a transparent overlay
  /// when none exists, fades it to 0.2 over 0.5 s and then pulses via OnStartHypnoComplete.
  /// </summary>
  public bool Hypnotize(float delay) {
    if (!_hypnoed) {
      _hypnoed = true;
      _sleeping = false;
      isWaking = false;
      GameObject sleep = sleepObject;
      if (sleep == null) {
        sleep = CreateSleepObject(0f);
      } else if (LeanTween.isTweening(sleepId)) {
        LeanTween.cancel(sleepObject, sleepId);
      }
      // Sleeping sets the overlay tag to "Sleep"; hypnosis clears it.
      sleepSprite.tag = "Untagged";
      sleepId = sleepSprite.AnimateAlpha(0.2f, 0.5f).setEase(LeanTweenType.easeInOutCubic).setOnComplete(OnStartHypnoComplete).setDelay(delay).uniqueId;
      return true;
    }
    return false;
  }

  /// <summary>
  /// Pulses between 0.2 and 0 forever, unless hypnosis ended before the first fade finished.
  /// </summary>
  private void OnStartHypnoComplete() {
    if (isHypnoed) {
      sleepId = sleepSprite.AnimateAlpha(0f, 0.5f).setRepeat(-1).setLoopPingPong().setEase(LeanTweenType.easeInOutCubic).uniqueId;
    }
  }

  public virtual void Unhypnotize() {
    Unhypnotize(0f);
  }

  /// <summary>
  /// Fades the overlay out over 1 s; OnCompleteWake then destroys it and returns the block to the
  /// grid.
  /// </summary>
  public void Unhypnotize(float delay) {
    if (_hypnoed) {
      _hypnoed = false;
      isWaking = false;
      _sleeping = false;
      GameObject sleep = sleepObject;
      if (sleep != null) {
        if (LeanTween.isTweening(sleepId)) {
          LeanTween.cancel(sleep, sleepId);
        }
        sleepId = sleepSprite.AnimateAlpha(0f, 1f).setEase(LeanTweenType.easeInOutCubic).setOnComplete(OnCompleteWake).setDelay(delay).uniqueId;
      }
    }
  }

  public bool isMasterSleeping {
    get { return entangleMaster != null ? entangleMaster.isSleeping : false; }
  }

  public virtual bool isSleeping {
    get { return _sleeping; }
    // Changes state at once with no fade: sleeping creates the overlay at 0.74 alpha, waking
    // destroys it.
    set {
      GameObject sleep = sleepObject;
      if (_sleeping != value) {
        _sleeping = value;
        if (_sleeping && sleep == null) {
          CreateSleepObject(0.74f);
          sleepSprite.tag = "Sleep";
        } else if (!_sleeping && sleep != null) {
          Destroy(sleep);
        }
      }
    }
  }

  public virtual void Sleep() {
    Sleep(0f);
  }

  /// <summary>
  /// Does nothing if already sleeping; fades the overlay to 0.74 over 1 s, then
  /// OnStartSleepComplete pulses it.
  /// </summary>
  public void Sleep(float delay) {
    if (!_sleeping) {
      if (sleepObject == null) {
        CreateSleepObject(0f);
      } else if (LeanTween.isTweening(sleepId)) {
        LeanTween.cancel(sleepObject, sleepId);
      }
      sleepSprite.tag = "Sleep";
      _sleeping = true;
      _hypnoed = false;
      isWaking = false;
      sleepId = sleepSprite.AnimateAlpha(0.74f, 1f).setEase(LeanTweenType.easeInOutCubic).setOnComplete(OnStartSleepComplete).setDelay(delay).uniqueId;
    }
  }

  /// <summary>
  /// Pulses between 0.74 and 0.5 every 3.5 s; skipped if the block woke before the fade finished.
  /// </summary>
  private void OnStartSleepComplete() {
    if (isSleeping) {
      sleepId = sleepSprite.AnimateAlpha(0.5f, 3.5f).setRepeat(-1).setLoopPingPong().setEase(LeanTweenType.easeInOutCubic).uniqueId;
    }
  }

  public virtual void Wake() {
    Wake(0f);
  }

  /// <summary>
  /// isWaking stays true until the 0.7 s fade ends, so isAnimating blocks grabbing and snapping
  /// during the wake.
  /// </summary>
  public void Wake(float delay) {
    if (_sleeping) {
      _sleeping = false;
      _hypnoed = false;
      isWaking = true;
      GameObject sleep = sleepObject;
      if (sleep != null) {
        if (LeanTween.isTweening(sleepId)) {
          LeanTween.cancel(sleep, sleepId);
        }
        sleepId = sleepSprite.AnimateAlpha(0f, 0.7f).setOnComplete(OnCompleteWake).setDelay(delay).uniqueId;
      }
    }
  }

  /// <summary>
  /// Removes the overlay and, unless the block is moving, adds it back to the board grid and
  /// commits.
  /// </summary>
  private void OnCompleteWake() {
    isWaking = false;
    Destroy(sleepObject);
    _sleepObject = null;
    sleepId = -1;
    if (!isDynamic) {
      BlockGrid grid = PuzzleController.instance.grid;
      grid.AddBlock(this);
      grid.CommitAdds(true);
    }
  }

  /// <summary>
  /// Refused while animating or while Move is MoveNone, MoveTrainSegment or MoveOnlyCollide;
  /// delegates compare equal when target and method match.
  /// </summary>
  public bool Snap() {
    if (!isAnimating && Move != new BlockEventMethod(MoveNone) &&
        Move != new BlockEventMethod(MoveTrainSegment) &&
        Move != new BlockEventMethod(MoveOnlyCollide)) {
      Transform trans = masterTransform;
      if (entangleId != Entangle.None) {
        // Every entangled member stops moving on its own; the first member holds the shared goal.
        foreach (Block b in entangleMaster.blocks) {
          b.Move = new BlockEventMethod(MoveNone);
        }
      }
      Block master = entangleId != Entangle.None ? entangleMaster.blocks[0] : this;
      // Stepped movement snaps to the step start when within 0.02 units of it (0.0004 squared),
      // and otherwise to the step end.
      if (FinishPhysics == new BlockEventMethod(master.FinishPhysicsStepped)) {
        float sqrDist = (trans.localPosition - master.stepStart).sqrMagnitude;
        master.dragGoal = sqrDist < 0.0004f ? master.stepStart : master.stepEnd;
        master.moveOffset = Vector3.zero;
        Move = new BlockEventMethod(master.MoveSteppedSnap);
        FinishPhysics = new BlockEventMethod(master.FinishPhysicsSteppedSnap);
        // Lazy but needed
        if (typeId == BlockType.Train) {
          foreach (TrainBlock train in ((TrainBlock)this).segments) {
            train.isSnapping = true;
          }
        }
      } else {
        // Free movement rounds to the nearest cell: x 1.0 gives round(1.39) = 1, so 0.72; y 1.1
        // gives round(1.57) = 2, so 1.4.
        master.dragGoal = new Vector3(Mathf.Round(trans.localPosition.x / Block.Size.x) * Block.Size.x,
                           Mathf.Round(trans.localPosition.y / Block.Size.y) * Block.Size.y);
        master.moveOffset = Vector3.zero;
        Move = new BlockEventMethod(master.MoveSnap);
        FinishPhysics = new BlockEventMethod(master.FinishPhysicsSnap);
      }
      isSnapping = true;
      return true;
    }
    return false;
  }

  public virtual void Shake() {
    Shake(0f);
  }

  /// <summary>
  /// Jitters the sprite by up to 0.03 units for 0.1 s, then restores the saved position.
  /// </summary>
  public void Shake(float delay) {
    shakePos = spriteTransform.localPosition;
    LeanTween.value(spriteObject, OnUpdateShake, 0f, 1f, 0.1f).setOnComplete(OnCompleteShake).setDelay(delay);
  }

  private void OnUpdateShake(float value) {
    // Keeps the current z so depth updates made during the shake are not undone.
    shakePos.z = spriteTransform.localPosition.z;
    spriteTransform.localPosition = shakePos + new Vector3(UnityEngine.Random.Range(-0.03f, 0.03f), UnityEngine.Random.Range(-0.03f, 0.03f));
  }

  private void OnCompleteShake() {
    spriteTransform.localPosition = shakePos;
  }

  public virtual void SleepShudder() {
    SleepShudder(0f);
  }

  /// <summary>
  /// Tweens the sprite (or the plain SpriteRenderer when there is no BlockSprite), the divot if
  /// already looked up, the hypno wave and a non-shaking entangle overlay toward DarkenColor.
  /// </summary>
  public void Darken() {
    if (blockSprite != null) {
      LeanTween.value(spriteObject, GetColorUpdateAction(), blockSprite.color, Block.DarkenColor, WallGrid.DarkenDuration);
    } else {
      LeanTween.value(spriteObject, OnUpdateSpriteColor, spriteRenderer.color, Block.DarkenColor, WallGrid.DarkenDuration);
    }
    if (_divotObject != null) {
      LeanTween.value(_divotObject, OnUpdateDivotColor, divotRenderer.color, Block.DarkenColor, WallGrid.DarkenDuration);
    }
    if (hypnoWave != null) {
      LeanTween.color(hypnoWave.gameObject, Block.DarkenColor, WallGrid.DarkenDuration);
    }
    if (entangleId != Entangle.None && !isEntangled) {
      LeanTween.value(entangleObject, OnUpdateEntangleColor, entangleSprite.color, GetEntangleColor() * Block.DarkenColor, WallGrid.DarkenDuration);
    }
  }

  private void OnUpdateEntangleColor(Color color) {
    entangleSprite.color = color;
  }

  private void OnUpdateDivotColor(Color color) {
    // Drops the tweened alpha: the new colour is fully opaque.
    divotRenderer.color = new Color(color.r, color.g, color.b);
  }

  private void OnUpdateSpriteColor(Color color) {
    spriteRenderer.color = color;
  }

  /// <summary>
  /// Bounces overlay alpha from 0.1 to 0.74 over 0.5 s, then resumes the sleep pulse; needs an
  /// existing sleep object.
  /// </summary>
  public void SleepShudder(float delay) {
    if (LeanTween.isTweening(sleepId)) {
      LeanTween.cancel(sleepObject, sleepId);
    }
    sleepId = LeanTween.value(sleepObject, OnUpdateShudder, 0.1f, 0.74f, 0.5f).setEase(LeanTweenType.easeOutBounce).setOnComplete(OnStartSleepComplete).setDelay(delay).uniqueId;
  }

  private void OnUpdateShudder(float value) {
    Color color = sleepSprite.color;
    color.a = value;
    sleepSprite.color = color;
  }

  /// <summary>
  /// Jolts the sprite 0.09 units in a random direction and springs it back over 0.5 s.
  /// </summary>
  public void StickyStuck() {
    Vector2 randVec = UnityEngine.Random.insideUnitCircle;
    Vector3 pos = _spriteTransform.localPosition;
    spriteTransform.localPosition = pos + (Vector3)(randVec.normalized * 0.09f);
    LeanTween.moveLocal(spriteObject, pos, 0.5f).setEase(LeanTweenType.easeOutElastic);
  }

  /// <summary>
  /// Sums the overlap of the test box with every cell of the bounding grid, filled or not; a box
  /// covering a whole 2x1 block gives 2 * 0.72 * 0.7 = 1.008.
  /// </summary>
  public float HitArea(Box testBox) {
    float area = 0f;
    Box iBox = new Box(testBox.x - transform.position.x, testBox.y - transform.position.y,
                       testBox.w, testBox.h);
    Box myBox = new Box(0f, 0f, Block.Size.x, Block.Size.y);
    for (int c = 0; c < colCount; c++) {
      for (int r = 0; r < rowCount; r++) {
        myBox.x = Block.Size.x * c;
        myBox.y = Block.Size.y * r;
        Box overlap = iBox.IntersectionBox(myBox);
        area += overlap.area;
      }
    }
    return area;
  }

  public bool HitTest(Vector2 pos) {
    // Converts the point to a cell index relative to the block's origin, flooring so negative
    // offsets map to negative cells.
    Vector2 localPos = pos - (Vector2)transform.position;
    return BlockCollider.Grid(grid, Mathf.FloorToInt(localPos.x / Block.Size.x), Mathf.FloorToInt(localPos.y / Block.Size.y));
  }

  ////////////
  // EVENTS //
  ////////////

  virtual protected void Start() {
    // Blocks start active, this might need to be changed at startup
    // Or replaced with a sanity wake function
    defaultScale = spriteTransform.localScale;
    // Blocks begin in drag mode with no post-physics step.
    draggedMoveMethod = new BlockEventMethod(MoveDragged);
    attachedMoveMethod = new BlockEventMethod(MoveAttached);
    Move = draggedMoveMethod;
    FinishPhysics = new BlockEventMethod(FinishPhysicsNone);
    // Only unlocked blocks get a goo list.
    if (!_isLocked) {
      goos = new List<StickyGoo>();
    }
    if (entangleId != Entangle.None) {
      Color c = GetEntangleColor();
      c.a = EntangleAlpha;
      entangleSprite.color = c;
    }
    if (colorId != BlockColor.None) {
      _adjacentBlocks = new List<Block>(); // Fix for hypno, may want to do a hypno list since crates can never get hypno'd
    }
    shadows = new List<GameObject>();
    if (_isLocked) {
      bolts = new List<GameObject>();
    }
    // Collects shadow and bolt children by name; bolts exists only for locked blocks.
    for (int i = 0; i < transform.childCount; i++) {
      GameObject child = transform.GetChild(i).gameObject;
      if (child.name == "shadow") {
        shadows.Add(child);
      } else if (child.name == "lock_bolt") {
        bolts.Add(child);
      }
    }
    // Train blocks do not build their shape in this method.
    if (_typeId != BlockType.Train) {
      InitShape();
    }
  }

  /// <summary>
  /// Builds the grid if missing, turns it clockwise in LandscapeLeft orientation, builds edges and
  /// the collider, and records the starting cell and step positions.
  /// </summary>
  protected void InitShape() {
    if (grid == null) {
      BuildGrid();
    }
    if (MetaCam.instance.orientation == ScreenOrientation.LandscapeLeft) {
      Rotate(false);
    }
    if (edges == null) {
      BuildEdges();
    }
    blockCollider = new BlockCollider(grid);
    blockCollider.block = this;
    blockCollider.transform = transform;
    stepCell = BlockGrid.ClosestCell(transform.position);
    stepStart = masterTransform.position;
    stepEnd = stepStart;
  }

  /// <summary>
  /// Width is one plus the rightmost column with a '1', height one plus the highest row;
  /// "010110000" gives 2x2, and an all-'0' string gives 1x1.
  /// </summary>
  public static void GetShapeStringDimensions(string shapeString, out int w, out int h) {
    w = 1;
    h = 1;
    if (shapeString[2] == '1' || shapeString[5] == '1' || shapeString[8] == '1') {
      w = 3;
    } else if (shapeString[1] == '1' || shapeString[4] == '1' || shapeString[7] == '1') {
      w = 2;
    }
    if (shapeString[6] == '1' || shapeString[7] == '1' || shapeString[8] == '1') {
      h = 3;
    } else if (shapeString[3] == '1' || shapeString[4] == '1' || shapeString[5] == '1') {
      h = 2;
    }
  }

  private void BuildGrid() {
    // A wrong length is only logged; the indexing below can then fail.
    if (_shapeString.Length != 9) {
      Debug.Log("Shape string is not equal to 9!");
    }
    int w, h;
    GetShapeStringDimensions(_shapeString, out w, out h);
    grid = new bool[w, h];
    for (int r = 0; r < h; r++) {
      for (int c = 0; c < w; c++) {
        int index = r * 3 + c;
        grid[c, r] = _shapeString[index] == '1';
      }
    }
  }

  /// <summary>
  /// Adds an edge for each filled cell side whose neighbour is empty: one cell gives 4 edges,
  /// "110000000" gives 6. Then each edge i gets AddNeighbor with every later edge k, so n edges
  /// make n(n-1)/2 calls.
  /// </summary>
  private void BuildEdges() {
    List<BlockEdge> edgeList = new List<BlockEdge>();
    for (Cell coord = new Cell(0, 0); coord.r < rowCount; coord.r++) {
      for (coord.c = 0; coord.c < colCount; coord.c++) {
        if (grid[coord.c, coord.r]) {
          for (int n = 0; n < 4; n++) {
            if (!GetGrid(coord + norms[n])) {
              edgeList.Add(new BlockEdge(coord, norms[n]));
            }
          }
        }
      }
    }
    edges = edgeList.ToArray();
    int j = 1;
    for (int i = 0; i < edges.Length - 1; i++) {
      for (int k = j; k < edges.Length; k++) {
        BlockEdge edgeI = edges[i];
        BlockEdge edgeK = edges[k];
        edgeI.AddNeighbor(edgeK);
      }
      j++;
    }
  }

  /// <summary>
  /// Sets sprite z from y, so lower blocks get smaller z; zOffset shifts a held block further.
  /// </summary>
  virtual public void UpdateSpriteDepth() {
    // Update depth
    Vector3 pos = spriteTransform.position;
    pos.z = pos.y - zOffset;
    spriteTransform.position = pos;
  }

  /// <summary>
  /// Refreshes depth after each fixed update while the block moves; it runs at least once.
  /// </summary>
  public IEnumerator UpdateSpriteDepthCoroutine() {
    do {
      yield return new WaitForFixedUpdate();
      UpdateSpriteDepth();
    } while (isEntangled || isAttached || isSnapping || _fingerId != -1 || isActiveTrainSegment);
  }

  /////////////
  // METHODS //
  /////////////

  public bool MoveOnlyCollide() {
    return true;
  }

  public bool MoveNone() {
    return false;
  }

  /// <summary>
  /// Moves toward dragGoal - moveOffset by at most DragStep per call: a goal 1.0 away is approached
  /// 0.17 at a time, or 0.051 with attached blocks.
  /// </summary>
  public bool MoveDragged() {
    blockCollider.StepLocks();
    Transform trans = masterTransform;
    Vector3 goal = dragGoal - moveOffset;
    Vector3 diff = goal - trans.localPosition;
    float norSqrMag = diff.sqrMagnitude;
    if (norSqrMag > 0f) {
      float dist = Mathf.Sqrt(norSqrMag);
      float magnitude = Mathf.Min(attachedBlocks.Count > 0 ? Block.DragStep * 0.3f : Block.DragStep, dist);
      Translate(diff * (magnitude / dist));
    }
    return true;
  }

  /// <summary>
  /// Follows the attach goal's master position plus moveOffset and detaches beyond
  /// DetachDistSqThresh. The step grows with squared distance: at 0.035 it is 0.17 * 0.5 + 0.005 =
  /// 0.09, and above 0.126 it is DragStep. The collider constrains the move.
  /// </summary>
  public bool MoveAttached() {
    blockCollider.StepLocks();
    Transform trans = masterTransform;
    Vector3 goal = attachGoal.masterTransform.localPosition + moveOffset;
    Vector3 diff = goal - trans.localPosition;
    float norSqrMag = diff.sqrMagnitude;
    if (norSqrMag > DetachDistSqThresh && isAttached) {
      Detach();
      return false;
    }
    if (norSqrMag > 0f) {
      float step = DragStep * (norSqrMag / 0.07f) + 0.005f;
      if (norSqrMag > 0.126f) {
        step = DragStep;
      }
      float dist = Mathf.Sqrt(norSqrMag);
      float magnitude = Mathf.Min(step, dist);
      Translate(blockCollider.ConstrainVector(diff * (magnitude / dist)));
    }
    return true;
  }

  /// <summary>
  /// Locks both collider axes and closes in by 0.017 per call until within 0.03 units, then sets
  /// the exact position and clears isSnapping, which FinishPhysicsSnap waits for.
  /// </summary>
  public bool MoveSnap() {
    blockCollider.lockX = CollLock.Axis;
    blockCollider.lockY = CollLock.Axis;
    Transform trans = masterTransform;
    Vector3 diff = dragGoal - trans.localPosition;
    float norSqrMag = diff.sqrMagnitude;
    if (norSqrMag > 0.0009f) {
      float dist = Mathf.Sqrt(norSqrMag);
      float magnitude = Mathf.Min(Block.DragStep * 0.1f, dist);
      Translate(diff * (magnitude / dist));
      return false;
    } else {
      SetPosition(dragGoal);
      isSnapping = false;
    }
    return false;
  }

  /// <summary>
  /// Like MoveSnap, but moves only while a step is in progress.
  /// </summary>
  public bool MoveSteppedSnap() {
    blockCollider.lockX = CollLock.Axis;
    blockCollider.lockY = CollLock.Axis;
    Transform trans = masterTransform;
    Vector3 diff = dragGoal - trans.localPosition;
    float norSqrMag = diff.sqrMagnitude;
    if (norSqrMag > 0.0009f) {
      float dist = Mathf.Sqrt(norSqrMag);
      float magnitude = Mathf.Min(Block.DragStep * 0.1f, dist);
      if (isStepping) {
        TranslateStepped(diff * (magnitude / dist));
      }
    } else {
      if (isStepping) {
        TranslateStepped(diff);
      }
      isSnapping = false;
    }
    return false;
  }

  /// <summary>
  /// When not stepping, picks a one-cell step toward the goal; an axis that is blocked or has no
  /// difference is scored 1000. From (0,0) toward (1.0, 0.3) the horizontal end scores 0.1684
  /// against 1.16 vertically and the current 1.09, so it steps right; ties go horizontal.
  /// </summary>
  public bool MoveStepped() {
    ResetSteppedCollLocks();
    Transform trans = masterTransform;
    Vector3 pos = trans.localPosition;
    Vector3 goal = dragGoal - moveOffset;
    Vector3 diff = goal - pos;
    float norSqrMag = diff.sqrMagnitude;

    if (!isStepping) {
      Vector3 hNormV = new Vector3(Mathf.Round(diff.x / Mathf.Abs(diff.x)), 0f);
      Vector3 vNormV = new Vector3(0f, Mathf.Round(diff.y / Mathf.Abs(diff.y)));
      Cell hCell = new Cell(Mathf.RoundToInt(hNormV.x), 0);
      Cell vCell = new Cell(0, Mathf.RoundToInt(vNormV.y));
      bool hCanMove = true;
      bool vCanMove = true;
      GetCanMove(hCell, vCell, out hCanMove, out vCanMove);
      Vector3 horEnd = pos + new Vector3(hNormV.x * Block.Size.x, 0f);
      Vector3 verEnd = pos + new Vector3(0f, vNormV.y * Block.Size.y);
      float sqrMagH = hCanMove && diff.x != 0f ? (goal - horEnd).sqrMagnitude : 1000f;
      float sqrMagV = vCanMove && diff.y != 0f ? (goal - verEnd).sqrMagnitude : 1000f;
      if (sqrMagH > 0f && sqrMagH < norSqrMag && sqrMagH <= sqrMagV) {
        SetStepNormal(hNormV, horEnd);
      } else if (sqrMagV > 0f && sqrMagV < norSqrMag && sqrMagV < sqrMagH) {
        SetStepNormal(vNormV, verEnd);
      }
    }

    if (isStepping) {
      // Ease stepping with distance
      float mag = Mathf.Clamp(0.13f * Mathf.Sqrt(norSqrMag), 0.13f, 0.67f);
      TranslateStepped(stepNorm * Block.DragStep * mag);
    }
    return true;
  }

  /// <summary>
  /// Non-head train segments lock both axes and return false; a head returns true.
  /// </summary>
  public bool MoveTrainSegment() {
    if (!((TrainBlock)this).isHead) {
      blockCollider.lockX = CollLock.Axis;
      blockCollider.lockY = CollLock.Axis;
      return false;
    }
    return true;
  }

  /// <summary>
  /// Stepping vertically fully locks x, and stepping horizontally fully locks y.
  /// </summary>
  protected virtual void ResetSteppedCollLocks() {
    blockCollider.lockX = stepNorm.y != 0 ? CollLock.Axis : (blockCollider.lockX & CollLock.AxisAll) << 2;
    blockCollider.lockY = stepNorm.x != 0 ? CollLock.Axis : (blockCollider.lockY & CollLock.AxisAll) << 2;
  }

  public virtual void TranslateStepped(Vector3 move) {
    Translate(move);
  }

  /// <summary>
  /// Moves the shared transform once, then every collider in the entangled group, or only this
  /// block's own.
  /// </summary>
  public virtual void Translate(Vector3 move) {
    masterTransform.localPosition += move;
    if (entangleId != Entangle.None) {
      foreach (Block b in entangleMaster.blocks) {
        b.blockCollider.Translate(move);
      }
    } else {
      blockCollider.Translate(move);
    }
  }

  public void SetPosition(Vector3 pos) {
    Vector3 diff = pos - masterTransform.localPosition;
    Translate(diff);
  }

  public void GetCanMove(Cell hCellNorm, Cell vCellNorm, out bool hCanMove, out bool vCanMove) {
    hCanMove = CanMoveBy(hCellNorm);
    vCanMove = CanMoveBy(vCellNorm);
  }

  /// <summary>
  /// Every filled cell, offset from stepCell by norm, must be free of blocks and walls on the
  /// board.
  /// </summary>
  public virtual bool CanMoveBy(Cell norm) {
    PuzzleController pc = PuzzleController.instance;
    for (int r = 0; r < rowCount; r++) {
      for (int c = 0; c < colCount; c++) {
        if (this[c, r]) {
          Cell testCell = stepCell + new Cell(c, r) + norm;
          if (pc.grid.BlockAt(testCell) != null || pc.wallGrid.IsWallAt(testCell)) {
            return false;
          }
        }
      }
    }
    return true;
  }

  /// <summary>
  /// Chooses the step axis from dir: horizontal when it can move and x dominates or vertical is
  /// blocked, else vertical; ends are measured from stepStart.
  /// </summary>
  public void FindAttachedStepNormal(Vector3 dir) {
    Vector3 absDir = new Vector3(Mathf.Abs(dir.x), Mathf.Abs(dir.y));
    Vector3 hNormV = new Vector3(dir.x / absDir.x, 0f);
    Vector3 vNormV = new Vector3(0f, dir.y / absDir.y);
    Cell hCell = new Cell(Mathf.RoundToInt(hNormV.x), 0);
    Cell vCell = new Cell(0, Mathf.RoundToInt(vNormV.y));
    bool hCanMove = true;
    bool vCanMove = true;
    GetCanMove(hCell, vCell, out hCanMove, out vCanMove);
    if (hCanMove && absDir.x > 0f && (!vCanMove || absDir.x > absDir.y)) {
      SetStepNormalAll(hNormV, stepStart + new Vector3(Block.Size.x * hNormV.x, 0f));
    } else if (vCanMove && absDir.y > 0f && (!hCanMove || absDir.y > absDir.x)) {
      SetStepNormalAll(vNormV, stepStart + new Vector3(0f, Block.Size.y * vNormV.y));
    }
  }

  public void SetStepNormalAll(Vector3 norm, Vector3 end) {
    if (entangleId != Entangle.None) {
      foreach (Block b in entangleMaster.blocks) {
        b.SetStepNormal(norm, end);
      }
    } else {
      SetStepNormal(norm, end);
    }
  }

  public virtual void SetStepNormal(Vector3 norm, Vector3 end) {
    stepNorm = norm;
    stepEnd = end;
    isStepping = true;
  }

  /// <summary>
  /// Fraction of the step done along its axis: start x 0, end 0.72, current 0.36 gives 0.5.
  /// </summary>
  public virtual float GetSteppedT() {
    Vector3 current = masterTransform.localPosition;
    return stepNorm.x != 0 ? (current.x - stepStart.x) / (stepEnd.x - stepStart.x) :
                             (current.y - stepStart.y) / (stepEnd.y - stepStart.y);
  }

  public bool FinishPhysicsNone() {
    return true;
  }

  /// <summary>
  /// Once MoveSnap clears isSnapping, the master (the group's last block when entangled) returns to
  /// drag mode and the controller completes the snap; returns true while still snapping.
  /// </summary>
  public bool FinishPhysicsSnap() {
    if (!isSnapping) {
      // Tween to nearest integer is complete, seal the deal
      Block master = _entangleId != Entangle.None ? entangleMaster.lastBlock : this;
      master.Move = master.draggedMoveMethod;
      master.FinishPhysics = new BlockEventMethod(master.FinishPhysicsNone);
      PuzzleController.instance.CompleteSnap(master);
      return false;
    }
    return true;
  }

  /// <summary>
  /// Within 0.02 of either end the block is set exactly there; reaching the end makes it the next
  /// start, and FinishStepped ends the step at exactly 0 or 1.
  /// </summary>
  public bool FinishPhysicsStepped() {
    if (isStepping) {
      float step = GetSteppedT();
      if (step < 0.02f) {
        step = 0f;
        SetPosition(stepStart);
      } else if (step > 0.98f) {
        step = 1f;
        SetPosition(stepEnd);
        stepStart = stepEnd;
      }
      FinishStepped(step);
    }
    return true;
  }

  public bool FinishPhysicsSteppedSnap() {
    FinishPhysicsStepped();
    return FinishPhysicsSnap();
  }

  /// <summary>
  /// Only t exactly 0 or 1 ends the step; reaching 1 also records the new board cell.
  /// </summary>
  public virtual void FinishStepped(float t) {
    if (t == 0f) {
      isStepping = false;
      stepNorm = Vector3.zero;
    }
    if (t == 1f) {
      isStepping = false;
      stepNorm = Vector3.zero;
      stepCell = BlockGrid.ClosestCell(transform.position);
    }
  }

  /// <summary>
  /// Removes itself from the goal's list before clearing the goal, which that removal needs.
  /// </summary>
  public void Detach() {
    attachGoal.attachedBlocks.Remove(this);
    attachGoal = null;
    Drop();
  }

  private bool DetachGoosPrivate() {
    if (goos.Count > 0) {
      // Iterates backward so removal does not skip goos.
      for (int i = goos.Count - 1; i >= 0; i--) {
        goos[i].Break();
        goos.RemoveAt(i);
      }
      return true;
    } else {
      return false;
    }
  }

  /// <summary>
  /// Breaks goos on the block or every entangled member, playing the break sound once if any broke.
  /// </summary>
  public void DetachGoos() {
    bool anyBroken = false;
    if (_entangleId == Entangle.None) {
      if (DetachGoosPrivate()) {
        anyBroken = true;
      }
    } else {
      foreach (Block block in entangleMaster.blocks) {
        if (block.DetachGoosPrivate()) {
          anyBroken = true;
        }
      }
    }
    if (anyBroken) {
      AudioSource.PlayClipAtPoint(PuzzleController.instance.stickyBreakSound, Vector3.zero);
    }
  }

  /// <summary>
  /// Removes and returns the last goo on that edge without breaking it; null if none.
  /// </summary>
  public StickyGoo RemoveGooWithEdge(BlockEdge edge) {
    for (int i = goos.Count - 1; i >= 0; i--) {
      StickyGoo goo = goos[i];
      if (goo.stickyEdge == edge) {
        goos.RemoveAt(i);
        return goo;
      }
    }
    return null;
  }
}

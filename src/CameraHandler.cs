/*
 * Moves an overhead camera around the map. Keys pan it in FixedUpdate, while Update turns mouse or
 * touch input into drags, pinch or scroll zoom and short taps, unless the pointer is over UI.
 * Start builds x and z bounds from the map size shifted by BoundsOffset, and pans and zooms are
 * clamped to them. A short tap raycasts into the scene and either moves the current player's
 * focused unit to a tapped tile or changes the player's focus. A tap can also set a transform that
 * the camera eases toward each physics step until manual input clears it.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class CameraHandler : MonoBehaviour

{

    public float PanSpeed = 20f;
    public float KeySpeed = 0.35f;
    public float ZoomSpeedTouch = 0.1f;
    public float ZoomSpeedMouse = .5f;
    public float minZoom = 35;
    public float maxZoom = 100;
    /// <summary>
    /// Added to both ends of each axis range, so the default -3 shifts the allowed range to [-3,
    /// size - 3].
    /// </summary>
    public float BoundsOffset = -3f;

    /// <summary>
    /// Index 0 is the minimum and index 1 the maximum; both arrays are filled in Start, which must
    /// run before any clamp.
    /// </summary>
    [HideInInspector]
    public float[] BoundsX ;
    [HideInInspector]
    public float[] BoundsZ ;


    // Pan
    Camera cam;
    /// <summary>
    /// Gates PanCamera; it is set on press and cleared on release or when a second finger lands, so
    /// a drag never continues from a stale start point.
    /// </summary>
    bool panActive;
      // where the pan was started
    Vector3 lastPanPosition;
    int panFingerId; // Touch mode only

    // Zoom
    bool zoomActive;
     // where the zoom was started
    Vector2[] lastZoomPositions; // Touch mode only
    // Click
    float downTime;
    /// <summary>
    /// Cleared by keys, presses, pinches and any nonzero zoom, so manual input always overrides
    /// following.
    /// </summary>
    Transform target; // if not null focus on it

    /// <summary>
    /// Shared by FixedUpdate for key input and ZoomCamera for its step; both reset it before use.
    /// </summary>
    Vector3 change;

    private void Start()
    {
        cam = GetComponent<Camera>();

        BoundsX = new float[2];
        BoundsZ = new float[2];

        // Size.y bounds the z axis; with a 20 by 30 map and offset -3, x ranges over [-3, 17] and
        // z over [-3, 27].
        Vector2Int Size = GameManager.instance.map.size;
        BoundsX[0] = 0 + BoundsOffset;
        BoundsX[1] = Size.x + BoundsOffset;
        BoundsZ[0] = 0 + BoundsOffset;
        BoundsZ[1] = Size.y + BoundsOffset;

    }


    private void FixedUpdate()
    {
        if (target != null)
        {
            // Moves 10% of the remaining distance each physics step toward a point 5 units behind
            // the target along the camera's view direction, so the camera eases in rather than
            // jumping.
            transform.position = Vector3.Lerp(transform.position, (target.position + CameraOffset(5)), 0.1f);
        }
        change = Vector3.zero;
        
        change.x = Input.GetAxis("Horizontal");
        change.y = Input.GetAxis("Vertical");

        if (change != Vector3.zero)
        {
            
            target = null;
            // Restoring y afterward keeps only the horizontal part of the local-space move, so key
            // panning holds a fixed height.
            float tmp = transform.position.y;
            transform.Translate(change*KeySpeed, Space.Self);
            transform.position = new Vector3(transform.position.x, tmp, transform.position.z);
            ClampToBounds();
        }
    }

    /// <summary>
    /// A pointer over UI skips all camera input for the frame, so UI presses never pan the map or
    /// tap it.
    /// </summary>
    void Update()
    {
        // React only if not interacting with UI
        if (IsMouseOverUI())
        {
        }
        else if (Input.touchSupported)
        {
            HandleTouch();
        }
        else
        {
            HandleMouse();
        }
    }

    void HandleTouch()
    {
            switch (Input.touchCount)
            {

                case 1:
                    // If there were two fingers before, they may not have released at exactly the same time.  Wait for both to release.
                    zoomActive = false;


                    // Handle finger movements based on tap
                    Touch touch = Input.GetTouch(0);

                    // Touch began, save position
                    if (touch.phase == TouchPhase.Began)
                    {
                        target = null;
                        // Time.fixedTime is read again on release; a release within 0.25 seconds
                        // counts as a tap.
                        downTime = Time.fixedTime;
                        lastPanPosition = touch.position;
                        // Recording the finger id makes moves and releases of any other finger
                        // ignored.
                        panFingerId = touch.fingerId;
                        panActive = true;
                    }
                    // Handle touch movement
                    else if (touch.fingerId == panFingerId && touch.phase == TouchPhase.Moved)
                    {
                        PanCamera(touch.position);
                    }
                    // Handle touch release
                    else if (touch.fingerId == panFingerId && touch.phase == TouchPhase.Ended)
                    {
                        if (Time.fixedTime - downTime < 0.25f)
                        {
                            HandleClick(touch.position);
                        }
                    }
                    break;
                case 2:
                // Clearing panActive stops the one-finger drag; when one finger remains, its phase
                // is not Began, so panning waits for a fresh press.
                target = null;
            
                // Disable other mode
                    panActive = false;


                    // Handle zoom gesture
                    Vector2[] newPositions = new Vector2[]{Input.GetTouch(0).position, Input.GetTouch(1).position};
                    // The first two-finger frame only records positions; zooming starts on the
                    // next frame, using the change in finger distance since the previous frame.
                    if (!zoomActive)
                    {
                        lastZoomPositions = newPositions;
                        zoomActive = true;
                    }
                    else
                    {
                        // Zoom based on offset between last finger positions and current position
                        float newDistance = Vector2.Distance(newPositions[0], newPositions[1]);
                        float oldDistance = Vector2.Distance(lastZoomPositions[0], lastZoomPositions[1]);
                        // Fingers spreading by 30 pixels gives offset 30, times 0.1 = 3, which
                        // ZoomCamera clamps to 0.1.
                        float offset = newDistance - oldDistance;

                        ZoomCamera(offset* ZoomSpeedTouch);
                      

                        lastZoomPositions = newPositions;
                    }
                    break;
                // Zero touches, or three or more, end both gestures.
                default:
                    panActive = false;
                    zoomActive = false;
                    break;

            }
    }

    void HandleMouse()
    {
        // On mouse down, capture it's position.
        // Otherwise, if the mouse is still down, pan the camera.
        if (Input.GetMouseButtonDown(0))
        {
            target = null;
            // Same tap rule as touch, but with a 0.15-second window.
            downTime = Time.fixedTime;
            panActive = true;
            lastPanPosition = Input.mousePosition;
        }
        else if (Input.GetMouseButtonUp(0))
        {
            if (Time.fixedTime - downTime < .15f) HandleClick(Input.mousePosition);
            panActive = false;
        }
        else if (Input.GetMouseButton(0))
        {
            PanCamera(Input.mousePosition);
        }

        // Check for scrolling to zoom the camera
        float scroll = Input.GetAxis("Mouse ScrollWheel");
        zoomActive = true;
        // Runs every frame; a zero scroll leaves change at zero, so nothing moves.
        ZoomCamera(scroll * ZoomSpeedMouse);
        zoomActive = false;
    }

    void PanCamera(Vector3 newPanPosition)
    {
        if (!panActive)
        {
            return;
        }



        // Determine how much to move the camera
        Vector3 _offset = cam.ScreenToViewportPoint(lastPanPosition - newPanPosition);
        Vector3 move = new Vector3(_offset.x * PanSpeed, 0, _offset.y * PanSpeed);
        
         
        // Saving and restoring y keeps the pan at a constant height, even though the local-space
        // move follows the camera's tilt.
        float tmp = transform.position.y;
            transform.Translate(move, Space.Self);
            transform.position = new Vector3(transform.position.x, tmp, transform.position.z);

        ClampToBounds();

        // Updating the start point each call makes every move relative to the previous frame.
        lastPanPosition = newPanPosition;

    }

    void ZoomCamera(float offset)
    {
        if (offset != 0) target = null;
        change = Vector3.zero;

        // Each step is limited to 0.1 units, so a large scroll or pinch cannot jump.
        offset = Mathf.Clamp(offset, -0.1f, 0.1f);

        // Positive offsets move forward only while the height exceeds minZoom, and negative ones
        // move back only while it is below maxZoom. Because the check comes before the step, the
        // height can pass a limit by up to 0.1.
        if (offset > 0)
        {
            if(transform.position.y > minZoom)
            {
                change = Vector3.forward * offset;
            }
        }
        else if(offset < 0)
        {
            if(transform.position.y < maxZoom)
            {
                change = Vector3.forward * offset;
            }
        }

        transform.Translate(change , Space.Self);
        // Moving along a tilted forward axis also shifts x and z, so the bounds are applied again.
        ClampToBounds();
    }
    void ClampToBounds()
    {
        // Only x and z are limited; height is left to the zoom checks.
        Vector3 posCopy = transform.position;
        posCopy.x = Mathf.Clamp(transform.position.x, BoundsX[0], BoundsX[1]);
        posCopy.z = Mathf.Clamp(transform.position.z, BoundsZ[0], BoundsZ[1]);

        transform.position = posCopy;
    }


    void HandleClick(Vector2 pos)
    {
        Ray ray = Camera.main.ScreenPointToRay(pos);
        if (Physics.Raycast(ray, out RaycastHit hit, Mathf.Infinity))
        {
            // The Interacable may sit on the hit object or on its direct parent; if neither has
            // one, the tap is ignored.
            Interacable i = hit.transform.GetComponent<Interacable>();
            if (i == null && hit.transform.parent != null) i = hit.transform.parent.GetComponent<Interacable>();
            if (i == null) return;
            // The exact type comparison sends subclasses of TileHandler down the non-tile path.
            if (i.GetType() == typeof(TileHandler))
            {
                Player current = GameManager.instance.currentPlayer;
                if ( current.focus != null && current.focus is Unit)
                {
                    Unit unit = current.focus.GetComponent<Unit>();
                    if (unit != null && unit.player == current)
                    {
                        // The tile's position less (0.5, 0, 0.5) is what the unit is checked and
                        // moved against; a tile at (3.5, 0, 2.5) gives (3, 0, 2).
                        Vector3 pos2 = hit.transform.position - new Vector3(0.5f,0f, .5f);
                        if (unit.CanMoveTo(pos2))
                        {
                            unit.MoveTo(pos2);
                            // Returning here keeps the unit focused and leaves the camera target
                            // unchanged.
                            return;
                        }
                        else
                        {
                            // An unreachable tile, or a unit not owned by the current player,
                            // drops the focus; the tile then becomes the focus below.
                            current.focus = null;
                        }
                    }
                    else
                    {
                        current.focus = null;
                    }
                }
                else
                {
                    // Runs the check once per village the player holds and breaks after framing,
                    // so only tiles of the player's own villages are framed.
                    foreach (Interacable v in GameManager.instance.currentPlayer.Interactables)
                    {
                        if(v is VillageController)
                        { 
                            VillageController vil = (VillageController)v;
                            TileHandler tile = i.GetComponent<TileHandler>();
                            if (tile.village == vil)
                            {
                                // Only a resource tile that belongs to this village gets a frame.
                                if (tile.tileInfo.IsRecource)
                                {
                                    tile.SpawnTileFrame();
                                    break;
                                }
                            }
                        }
                    }
                    
                }
            }
            // Any tapped interactable that did not lead to a unit move becomes the player's focus.
            GameManager.instance.currentPlayer.focus = i;

            // Only interactables flagged cameraTarget make the camera start following them.
            if (i.cameraTarget) target = hit.transform;
        }
        else
        {
            return;
        }
    }


    bool IsMouseOverUI()
    {
        if (Input.touchCount > 0)
            return EventSystem.current.IsPointerOverGameObject(Input.GetTouch(0).fingerId);
        return EventSystem.current.IsPointerOverGameObject();
    }

    Vector3 CameraOffset(float height)
    {
        Vector3 v = new Vector3(0,0,-height);
        // Returns a world-space vector pointing height units backward along the camera's view
        // direction.
        return transform.TransformDirection(v);
    }

}

using FairyGUI;
using UnityEngine;

/// <summary>
/// The scene camera: it looks down at a focus point on the ground from a height, at a
/// depression angle, turned in quarter turns around the focus. Moved by the keys, by the mouse at
/// the screen edge, and it tells which terrain tile is under the mouse.
/// </summary>
public class GameCamera : MonoBehaviour
{
    /// <summary>Height above the focus point; the world UI scales with 6 / height.</summary>
    public float height = 10f;
    public float moveSpeed = 8f;
    /// <summary>The depression angles the camera switches between, in degrees.</summary>
    public float depressionAngle_Normal = 55f;
    public float depressionAngle_Top = 90f;
    /// <summary>Above this angle monsters move to the attack-range layer.</summary>
    public float throttleDepressionAngleToChangeLayer = 70f;
    public bool enableBoundaryMovement = true;
    /// <summary>Pixels from the screen edge where the mouse scrolls the view.</summary>
    public float boundaryWidth = 2f;

    private Camera _camera;
    private Vector3 focus;
    private int yawQuarterTurns;

    public Camera Camera => _camera ? _camera : (_camera = GetComponent<Camera>());

    public float DepressionAngle { get; private set; }

    private void Awake()
    {
        Reset();
    }

    private void Update()
    {
        if (enableBoundaryMovement && (SaveCenter.MetaData?.boundaryMovement ?? false) && !Stage.isTouchOnUI)
        {
            var mouse = ScreenMousePosition;
            if (mouse.x <= boundaryWidth) MoveLeft();
            if (mouse.x >= Screen.width - boundaryWidth) MoveRight();
            if (mouse.y <= boundaryWidth) MoveBack();
            if (mouse.y >= Screen.height - boundaryWidth) MoveForward();
        }
    }

    /// <summary>Centres the view on the terrain's origin, at the normal angle, unturned.</summary>
    public void Reset()
    {
        focus = Main.Terrain.CoordToPosition(Vector2Int.zero);
        yawQuarterTurns = 0;
        DepressionAngle = depressionAngle_Normal;
        Apply();
    }

    public void MoveForward() => Move(Vector3.forward);
    public void MoveBack() => Move(Vector3.back);
    public void MoveLeft() => Move(Vector3.left);
    public void MoveRight() => Move(Vector3.right);

    /// <summary>Called every frame a key is held, so the step is speed × the frame's real time.</summary>
    private void Move(Vector3 direction)
    {
        focus += Yaw * direction * (moveSpeed * Time.unscaledDeltaTime);
        Apply();
    }

    public void RotateClockwise()
    {
        yawQuarterTurns++;
        Apply();
    }

    public void RotateCounterclockwise()
    {
        yawQuarterTurns--;
        Apply();
    }

    public void SwitchCameraDepressAngle()
    {
        DepressionAngle = DepressionAngle == depressionAngle_Top ? depressionAngle_Normal : depressionAngle_Top;
        Apply();
    }

    private Quaternion Yaw => Quaternion.Euler(0, yawQuarterTurns * 90f, 0);

    private void Apply()
    {
        var rotation = Yaw * Quaternion.Euler(DepressionAngle, 0, 0);
        var distance = height / Mathf.Sin(DepressionAngle * Mathf.Deg2Rad);
        transform.rotation = rotation;
        transform.position = focus - rotation * Vector3.forward * distance;
    }

    public Vector3 WorldToScreen(Vector3 position) => Camera.WorldToScreenPoint(position);

    /// <summary>The mouse in screen space (pixels, y up), from the UI's touch position (y down).</summary>
    private static Vector3 ScreenMousePosition
    {
        get
        {
            var touch = Stage.inst.touchPosition;
            return new Vector3(touch.x, Screen.height - touch.y, 0);
        }
    }

    /// <summary>
    /// The terrain tile under the mouse: null when the mouse is over the UI, misses the ground
    /// or points outside the map.
    /// </summary>
    public Vector2Int? GetMouseCoord()
    {
        if (Stage.isTouchOnUI) return null;
        var terrain = Main.Terrain;
        var ray = Camera.ScreenPointToRay(ScreenMousePosition);
        var ground = new Plane(terrain.transform.up, terrain.transform.position);
        if (!ground.Raycast(ray, out var enter)) return null;
        var coord = terrain.PositionToCoord(ray.GetPoint(enter));
        return terrain.Data.IsInMap(coord) ? coord : (Vector2Int?)null;
    }
}

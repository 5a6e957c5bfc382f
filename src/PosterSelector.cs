/*
 * Picks the poster under the player's crosshair and lets the player move it across surfaces and
 * rotate it. CheckSelection intersects the camera ray with the plane of each registered poster's
 * mesh and keeps the nearest hit. TryMoveSelectedPoster toggles move mode for whichever poster is
 * selected. While moving, UpdateMovingPoster raycasts into the world and puts the poster on the
 * hit surface, pushed out along the surface normal. An R-key InputAction rotates the moving
 * poster. All state is static, and the moving poster is kept apart from the selection, so changing
 * the selection does not change which poster moves.
 */
using GameNetcodeStuff;
using System;
using UnityEngine;
using UnityEngine.InputSystem;

namespace moveposters;

internal static class PosterSelector
{
    /// <summary>
    /// Null until SubscribeToRotate runs; the null check there makes the subscription happen once.
    /// </summary>
    private static InputAction _rotateAction;
    private static bool _isMoving;
    private static GameObject? _movingPoster;

    public static GameObject? SelectedPoster => _selectedPoster;

    private static GameObject? _selectedPoster;
    /// <summary>
    /// A disabled or missing camera returns without touching the selection, so the previous
    /// selection stays.
    /// </summary>
    public static void CheckSelection(PlayerControllerB player)
    {
        if (player == null)
            return;

        var camera = player.gameplayCamera;
        if (camera == null || !camera.enabled)
            return;

        var ray = new Ray(camera.transform.position, camera.transform.forward);

        GameObject? nearestPoster = null;
        float nearestDistance = float.MaxValue;

        foreach (var poster in PosterFeature.AllPosters)
        {
            if (poster == null || !poster.activeInHierarchy)
                continue;

            if (!TryIntersectPoster(ray, poster, out var distance))
                continue;

            // Strict comparison means that on equal distances the poster earlier in AllPosters
            // wins.
            if (distance >= nearestDistance)
                continue;

            nearestPoster = poster;
            nearestDistance = distance;
        }

        // When nothing is hit the selection is cleared to null.
        SetSelectedPoster(nearestPoster);
    }
    private static void SetSelectedPoster(GameObject? poster)
    {
        if (_selectedPoster == poster)
            return;

        _selectedPoster = poster;

        if (_selectedPoster != null)
        {
            Plugin.LogInfo(
                $"Selected poster: {_selectedPoster.name}");
        }
        else
        {
            Plugin.LogInfo("Selected poster: NONE");
        }
    }
    /// <summary>
    /// Intersects the ray with the plane through the mesh bounds center, whose normal is the
    /// poster's forward axis, then checks the hit against the mesh bounds in local space. Only mesh
    /// data is used, so the poster needs no collider for selection.
    /// </summary>
    private static bool TryIntersectPoster(
        Ray ray,
        GameObject poster,
        out float distance)
    {
        distance = 0.0f;

        var meshFilter = poster.GetComponent<MeshFilter>();
        if (meshFilter == null || meshFilter.sharedMesh == null)
            return false;

        var mesh = meshFilter.sharedMesh;
        var bounds = mesh.bounds;

        var transform = poster.transform;

        var normal = transform.forward;

        // Ray and transform.forward are unit vectors, so this is the cosine of their angle; the
        // 0.0001 threshold rejects rays that almost graze the plane.
        var denominator = Vector3.Dot(ray.direction, normal);

        // Ray roughly parallel to poster.
        if (Mathf.Abs(denominator) < 0.0001f)
            return false;

        var center = transform.TransformPoint(bounds.center);

        // Example: origin (0,0,0), direction (0,0,1), center (0,0,3), normal (0,0,-1) gives
        // (-3)/(-1) = 3 m, so either side of the poster can be hit.
        var hitDistance =
            Vector3.Dot(center - ray.origin, normal) /
            denominator;

        // Poster is behind camera.
        if (hitDistance < 0.0f)
            return false;

        var hitPoint = ray.GetPoint(hitDistance);

        // Local space lets the axis-aligned mesh bounds be tested directly, with the poster's
        // scale and rotation removed.
        var localHit =
            transform.InverseTransformPoint(hitPoint);

        // Slight tolerance for cursed wall placement.
        bounds.Expand(0.05f);

        if (!bounds.Contains(localHit))
            return false;

        distance = hitDistance;
        return true;
    }
    /// <summary>
    /// A second call always stops moving, whatever is currently selected.
    /// </summary>
    public static void TryMoveSelectedPoster()
    {
        if (_isMoving)
        {
            if (_movingPoster != null)
            {
                Plugin.LogInfo(
                    $"Stopped moving poster: {_movingPoster.name}");
            }
            else
            {
                Plugin.LogInfo("Stopped moving poster: NONE");
            }

            _isMoving = false;
            _movingPoster = null;
            return;
        }

        if (_selectedPoster == null)
            return;

        // The poster is captured at toggle time, so later selection changes do not affect which
        // poster moves.
        _movingPoster = _selectedPoster;
        _isMoving = true;

        Plugin.LogInfo(
            $"Started moving poster: {_movingPoster.name}");
    }
    public static void UpdateMovingPoster(Camera camera)
    {
        if (!_isMoving || _movingPoster == null)
            return;

        // A BoxCollider is required. It is disabled during the raycast so the ray cannot hit the
        // poster itself, and finally restores its earlier state on every exit, including the early
        // return.
        var collider = _movingPoster.GetComponent<BoxCollider>();
        if (collider == null)
            return;

        var wasEnabled = collider.enabled;
        collider.enabled = false;

        try
        {
            var ray = new Ray(
                camera.transform.position,
                camera.transform.forward);

            // The ray reaches up to 20 m and skips triggers; layer mask 2305 decides which
            // surfaces count.
            if (!Physics.Raycast(
                    ray,
                    out var hit,
                    20.0f,
                    2305,
                    QueryTriggerInteraction.Ignore))
            {
                return;
            }

            // Uses the collider's local size, unscaled. Example: size x=1, z=0.1 gives
            // (0.05+0.5)/20 = 0.0275, plus 0.01 puts the poster 0.0375 units off the surface.
            var wallOffset =
                (collider.size.z / 2.0f + collider.size.x / 2.0f) / 20.0f;

            var finalPoint =
                hit.point + hit.normal * (wallOffset + 0.01f);

            // Only the position is set; the rotation is not matched to the surface normal and
            // changes only through the R key.
            _movingPoster.transform.position = finalPoint;
        }
        finally
        {
            collider.enabled = wasEnabled;
        }
    }
    public static void SubscribeToRotate()
    {
        if (_rotateAction != null)
            return;

        // This standalone action does not depend on the game's input maps and stays enabled once
        // enabled.
        _rotateAction = new InputAction(
            "MovePosterRotate",
            InputActionType.Button,
            "<Keyboard>/r");

        _rotateAction.performed += OnRotatePerformed;
        _rotateAction.Enable();

        Plugin.LogInfo("Subscribed to poster rotation input.");
    }
    private static void OnRotatePerformed(
        InputAction.CallbackContext context)
    {
        if (!_isMoving || _movingPoster == null)
            return;

        // Each press turns the poster 15 degrees around world up, so 24 presses make a full turn.
        _movingPoster.transform.Rotate(
            Vector3.up,
            15.0f,
            Space.World);
    }
}

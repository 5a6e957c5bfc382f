/*
 * Makes a shell look like a poster by copying the poster's mesh, materials and renderer enabled
 * state onto the shell's child named Cube. Both objects need a MeshFilter and MeshRenderer; if
 * anything is missing it logs a warning and leaves the shell unchanged. The shared mesh and
 * material assets are assigned, not copies, so the shell and the poster reference the same assets.
 */
using UnityEngine;

namespace moveposters;

internal static class PosterShellTest
{
    public static void ApplyPosterVisual(GameObject shell, GameObject poster)
    {
        if (shell == null || poster == null)
        {
            Plugin.LogWarning(
                "Cannot apply poster visual: shell or poster is null.");
            return;
        }

        var posterMeshFilter =
            poster.GetComponent<MeshFilter>();

        var posterRenderer =
            poster.GetComponent<MeshRenderer>();

        if (posterMeshFilter == null ||
            posterRenderer == null)
        {
            Plugin.LogWarning(
                $"Poster {poster.name} is missing MeshFilter or MeshRenderer.");
            return;
        }

        // Transform.Find with a plain name searches only direct children, so Cube must be an
        // immediate child of the shell.
        var paintingCube =
            shell.transform.Find("Cube");

        if (paintingCube == null)
        {
            Plugin.LogWarning(
                "Classic Painting shell has no Cube child.");
            return;
        }

        var paintingMeshFilter =
            paintingCube.GetComponent<MeshFilter>();

        var paintingRenderer =
            paintingCube.GetComponent<MeshRenderer>();

        // Every check comes before any assignment, so a failure never leaves the shell half
        // changed. The Cube keeps its own transform, so the poster mesh is drawn with the Cube's
        // scale and orientation.
        if (paintingMeshFilter == null ||
            paintingRenderer == null)
        {
            Plugin.LogWarning(
                "Classic Painting Cube is missing MeshFilter or MeshRenderer.");
            return;
        }

        // Replace painting mesh with poster mesh.
        paintingMeshFilter.sharedMesh =
            posterMeshFilter.sharedMesh;

        // Match material count.
        paintingRenderer.sharedMaterials =
            posterRenderer.sharedMaterials;

        // Keep visible.
        paintingRenderer.enabled =
            posterRenderer.enabled;

        Plugin.LogInfo(
            $"Applied {poster.name} visual to shell.");

        // Logs the mesh and material count that were copied.
        Plugin.LogInfo(
            $"  Mesh: {posterMeshFilter.sharedMesh}");

        Plugin.LogInfo(
            $"  Material count: {posterRenderer.sharedMaterials.Length}");
    }
}

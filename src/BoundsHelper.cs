/*
 * Computes world-space axis-aligned boxes around object hierarchies and draws them as debug lines.
 * GetBoundsFromGameObject merges enabled MeshRenderers from several roots, and enabled Colliders
 * when asked, skipping boxes that are zero on every axis. GetCompleteBounds walks one hierarchy
 * recursively: it first averages the renderer centers to seed the box, then encapsulates every
 * renderer. DrawBounds works on any Bounds and traces it edge by edge.
 */
using UnityEngine;
using System.Collections.Generic;

public static class BoundsHelper
{
    /// <summary>
    /// gos must hold at least one object, since gos[0] seeds the result. If nothing qualifies, the
    /// result is a zero-size box at that object's position.
    /// </summary>
    public static Bounds GetBoundsFromGameObject(bool includeColliders, params GameObject[] gos)
    {
        // Store renderers of gameObjects
        List<Renderer> renderers = new List<Renderer>();
        for (int goId = 0; goId < gos.Length; goId++)
        {
            // Passing true also gathers renderers under inactive children, so only each
            // component's enabled flag filters them below.
            renderers.AddRange(gos[goId].GetComponentsInChildren<Renderer>(true));
        }

        // Store bounds of all objects
        Bounds bounds = new Bounds(gos[0].transform.position, Vector3.zero);
        // The first qualifying bounds replaces the seed box instead of growing it, so the position
        // of gos[0] never stretches the result.
        bool firstTime = true;

        // Find the bounds of the MeshRenderers
        for (int rendererId = 0; rendererId < renderers.Count; rendererId++)
        {
            // Other renderer types, such as skinned or particle renderers, are left out.
            if (!(renderers[rendererId] is MeshRenderer))
                continue;

            if (!renderers[rendererId].enabled)
                continue;

            Vector3 size = renderers[rendererId].bounds.size;
            // Only boxes that are zero on all three axes are skipped; a flat quad with one zero
            // axis still counts.
            if (Mathf.Approximately(size.x, 0) && Mathf.Approximately(size.y, 0) && Mathf.Approximately(size.z, 0))
                continue;

            if (firstTime)
            {
                firstTime = false;
                bounds = renderers[rendererId].bounds;
            }
            else
                bounds.Encapsulate(renderers[rendererId].bounds);
        }
        
        // Also add the bounds of the Colliders
        if (includeColliders)
        {
            // Store colliders of gameObjects
            List<Collider> colliders = new List<Collider>();
            for (int goId = 0; goId < gos.Length; goId++)
            {
                colliders.AddRange(gos[goId].GetComponentsInChildren<Collider>(true));
            }

            for (int colliderId = 0; colliderId < colliders.Count; colliderId++)
            {
                if (!colliders[colliderId].enabled)
                    continue;

                Vector3 size = colliders[colliderId].bounds.size;
                if (Mathf.Approximately(size.x, 0) && Mathf.Approximately(size.y, 0) && Mathf.Approximately(size.z, 0))
                    continue;

                // firstTime is shared with the renderer pass. When no renderer qualified, the
                // first collider replaces the seed instead.
                if (firstTime)
                {
                    firstTime = false;
                    bounds = colliders[colliderId].bounds;
                }
                else
                    bounds.Encapsulate(colliders[colliderId].bounds);
            }
        }

        return bounds;
    }

    
    private static void FindBounds(Transform transform, ref Bounds bounds)
    {
        // Get the Renderer component from the model
        Renderer renderObject = transform.GetComponent<Renderer>();
        if (renderObject != null)
        {
            bounds.Encapsulate(renderObject.bounds);
        }

        // Include childs
        foreach (Transform childTransform in transform)
        {
            FindBounds(childTransform, ref bounds);
        }
    }
    /// <summary>
    /// Example: renderers centered at (0,0,0) and (4,0,0) give a seed of (2,0,0). An average of
    /// centers lies inside the combined box, so seeding there adds no extra volume. With no
    /// renderers the result is a zero-size box at the world origin.
    /// </summary>
    public static Bounds GetCompleteBounds(GameObject go)
    {
        // Centre of the GameObject
        Vector3 center = Vector3.zero;
        int amount = 0;
        AddCenter(go.transform, ref center, ref amount);
        if (amount > 0)
            center /= amount; // Average

        // Bounds of the GameObject
        Bounds bounds = new Bounds(center, Vector3.zero);
        AddBounds(go.transform, ref bounds);

        return bounds;
    }

    /// <summary>
    /// Sums renderer centers over the whole subtree, depth first, and counts them; every renderer
    /// counts, whatever its type or enabled state.
    /// </summary>
    private static void AddCenter(Transform root, ref Vector3 center, ref int amount)
    {
        // Get the Renderer component from the model
        Renderer renderObject = root.GetComponent<Renderer>();
        if (renderObject != null)
        {
            center += renderObject.bounds.center;
            amount++;
        }

        // Include childs
        foreach (Transform childTransform in root)
        {
            AddCenter(childTransform, ref center, ref amount);
        }
    }

    /// <summary>
    /// Grows bounds by each renderer in the subtree, with no filtering on type, enabled state or
    /// size.
    /// </summary>
    private static void AddBounds(Transform root, ref Bounds bounds)
    {
        // Get the Renderer component from the model
        Renderer renderObject = root.GetComponent<Renderer>();
        if (renderObject != null)
        {
            bounds.Encapsulate(renderObject.bounds);
        }

        // Include childs
        foreach (Transform childTransform in root)
        {
            AddBounds(childTransform, ref bounds);
        }
    }

    /// <summary>
    /// Draws the twelve edges: four around the min-z face, four around the max-z face and four
    /// joining matching corners. duration is passed straight to Debug.DrawLine.
    /// </summary>
    public static void DrawBounds(Bounds b, Color c, float duration)
    {
        var min = b.min;
        var max = b.max;

        Debug.DrawLine(new Vector3(min.x, min.y, min.z), new Vector3(max.x, min.y, min.z), c, duration);
        Debug.DrawLine(new Vector3(max.x, min.y, min.z), new Vector3(max.x, max.y, min.z), c, duration);
        Debug.DrawLine(new Vector3(max.x, max.y, min.z), new Vector3(min.x, max.y, min.z), c, duration);
        Debug.DrawLine(new Vector3(min.x, max.y, min.z), new Vector3(min.x, min.y, min.z), c, duration);

        Debug.DrawLine(new Vector3(min.x, min.y, max.z), new Vector3(max.x, min.y, max.z), c, duration);
        Debug.DrawLine(new Vector3(max.x, min.y, max.z), new Vector3(max.x, max.y, max.z), c, duration);
        Debug.DrawLine(new Vector3(max.x, max.y, max.z), new Vector3(min.x, max.y, max.z), c, duration);
        Debug.DrawLine(new Vector3(min.x, max.y, max.z), new Vector3(min.x, min.y, max.z), c, duration);


        Debug.DrawLine(new Vector3(min.x, min.y, min.z), new Vector3(min.x, min.y, max.z), c, duration);
        Debug.DrawLine(new Vector3(max.x, min.y, min.z), new Vector3(max.x, min.y, max.z), c, duration);
        Debug.DrawLine(new Vector3(min.x, max.y, min.z), new Vector3(min.x, max.y, max.z), c, duration);
        Debug.DrawLine(new Vector3(max.x, max.y, min.z), new Vector3(max.x, max.y, max.z), c, duration);
    }
}

/*
 * Hides and shows GameObjects from CullingGroup visibility events. RunCulling builds one bounding
 * sphere per given object and adds a Cullable where one is missing. Index i in `all`, `cullables`
 * and `cullablesRadius` refers to the same object. It registers the spheres with a CullingGroup on
 * the main camera, then widens the camera's field of view to 179 degrees for one second and
 * restores it. Each state-change event activates or deactivates the matching object. Sphere
 * positions are copied once when RunCulling runs, so they do not follow objects that move
 * afterwards.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

[ExecuteInEditMode]
public class Cullable : MonoBehaviour
{
    private Renderer _renderer;
    private static readonly AGLog<Cullable> Log = new AGLog<Cullable>();

    private void Awake()
    {
        // When the object has no Renderer, ToggleVisibility does nothing, so the CullingGroup
        // cannot deactivate it.
        _renderer = gameObject.GetComponent<Renderer>();
        if(_renderer == null)
        {
            Log.Debug("obj:" + gameObject.name + " with empty Renderer");
        }
    }

    public void ToggleVisibility(bool isVisible)
    {
        if(_renderer)
        {
            // Changes the whole GameObject's active state, children included, not just its
            // renderer.
            gameObject.SetActive(isVisible);
        }
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.magenta;
        var cullingBoundingSphere = CullingManager.Instance.GetBoundingSphere(this);
        // Drawn 1% larger than the yellow sphere that CullingManager draws for the same object, so
        // the two outlines do not overlap.
        Gizmos.DrawWireSphere(cullingBoundingSphere.position, cullingBoundingSphere.radius * 1.01f);
    }
}

public class CullingManager : AGSingletonMonoBehaviour<CullingManager>
{
    /// <summary>
    /// Filled by RunCulling with one entry per cullable. CullingGroup event indices point into this
    /// array and into `cullables`.
    /// </summary>
    public BoundingSphere[] all;
    public List<GameObject> Holders;
    private List<Cullable> cullables;
    public List<float> cullablesRadius;
    CullingGroup cg;

    public IEnumerator RunCulling(IList<GameObject> allMeshes)
    {
        cullables = new List<Cullable>();
        cullablesRadius = new List<float>();

        for(var i = 0; i < allMeshes.Count; i++)
        {
            var entry = allMeshes[i];
            var radius = 1f;

            var light = entry.GetComponent<Light>();
            if (light)
            {
                // We don't want directional lights to be culled
                if (light.type == LightType.Directional)
                {
                    // A directional light gets no Cullable and no sphere, so it is never toggled.
                    continue;
                }

                // A point or spot light is culled by its reach, so range 10 gives radius 10.
                radius = light.range;

            }
            else
            {
                var mrenderer = entry.GetComponent<Renderer>();
                if (mrenderer)
                {
                    // Combines the x and y extents of the world-space bounds, which already hold
                    // the object's scale; extents 2 and 1 give sqrt(4 + 1) ≈ 2.24. Objects with
                    // neither a light nor a renderer keep radius 1.
                    radius = Mathf.Sqrt(Mathf.Pow(mrenderer.bounds.extents.x, 2) + Mathf.Pow(mrenderer.bounds.extents.y, 2));
                }
            }
            var item = entry.GetComponent<Cullable>();

            if (!item)
            {
                // Objects not yet marked are made cullable here, so callers can pass plain
                // GameObjects.
                item = entry.AddComponent<Cullable>();
            }

            item.enabled = true;
            cullables.Add(item);
            cullablesRadius.Add(radius);
        }

        var camera = Camera.main;
        var originalFov = camera.fieldOfView;
        cg = new CullingGroup { targetCamera = camera };
        // Sized from cullables, not allMeshes, because skipped directional lights leave fewer
        // entries.
        all = new BoundingSphere[cullables.Count];

        for(var i = 0; i < all.Length; i++)
        {
            // BoundingSphere is a struct, so the element is copied, filled in and written back.
            var bounds = all[i];
            bounds.position = cullables[i].transform.position;
            bounds.radius = cullablesRadius[i];
            all[i] = bounds;
        }

        cg.SetBoundingSpheres(all);
        cg.SetBoundingSphereCount(all.Length);
        // Events start only after the spheres are in place, so an event index always has a
        // matching Cullable.
        cg.onStateChanged = OnStateChanged;

        yield return new WaitForSeconds(1);

        // For one second the camera sees almost everything in front of it. Afterwards it returns
        // to the value read before any change.
        camera.fieldOfView = 179;

        yield return new WaitForSeconds(1);

        camera.fieldOfView = originalFov;
    }

    void OnStateChanged(CullingGroupEvent evt)
    {
        Debug.Log($"evt index:{evt.index} becomeVisible:{evt.hasBecomeVisible} becomeInvisible:{evt.hasBecomeInvisible}");
        // The event index is the position in the array passed to SetBoundingSpheres, which matches
        // the position in `cullables`.
        cullables[evt.index].ToggleVisibility(evt.isVisible);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Nothing to release when RunCulling never ran.
        if (cg == null)
        {
            return;
        }
        // The callback is detached before Dispose, so it cannot reach this manager during
        // teardown.
        cg.onStateChanged = null;
        cg.Dispose();
        cg = null;
        // Destroyed Cullables compare false and are skipped. Objects keep whatever active state
        // they had last.
        foreach (var entry in cullables)
        {
            if (entry)
            {
                entry.enabled = false;
            }
        }
    }

    void OnDrawGizmos()
    {
        Gizmos.color = Color.yellow;
        DrawFrustum(Camera.main);
        if (all == null)
        {
            return;
        }
        foreach (var entry in all)
        {
            Gizmos.DrawWireSphere(entry.position, entry.radius);
        }
    }

    void DrawFrustum(Camera cam)
    {
        var currentGizmosMatrix = Gizmos.matrix;

        Gizmos.matrix = Matrix4x4.TRS(cam.transform.position,
                                      cam.transform.rotation,
                                      new Vector3(cam.aspect, 1.0f, 1.0f));

        // The far plane is set from the camera's negated z position, so a camera at z = -10 draws
        // the frustum out to 10 units.
        Gizmos.DrawFrustum(Vector3.zero, cam.fieldOfView, -cam.transform.position.z,
                           cam.nearClipPlane, 1f);

        Gizmos.matrix = currentGizmosMatrix;
    }

    public BoundingSphere GetBoundingSphere(Cullable cullable)
    {
        var index = cullables.IndexOf(cullable);
        return all[index];
    }
}

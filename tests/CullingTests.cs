/*
 * Checks that CullingManager.RunCulling gives each listed object a Cullable, apart from a
 * directional light. It also checks that the manager derives a bounding radius for each Cullable
 * and deactivates objects that are out of the camera's view. Destroying the manager must leave the
 * culled state as it is and disable every Cullable.
 */
using System.Collections.Generic;
using System.Linq;
using NUnit.Framework;
using UnityEngine;

public class CullingTests : GameTest
{
    static GameObject Place(string name, float x, float z)
    {
        var go = new GameObject(name);
        go.transform.position = new Vector3(x, 0, z);
        return go;
    }

    static GameObject WithRenderer(string name, float x, float z)
    {
        var go = Place(name, x, z);
        // The half sizes of this box are 2, 1 and 1, so the expected radius of 2.236 is the square
        // root of 2² + 1².
        go.AddComponent<Renderer>().bounds = new Bounds(Vector3.zero, new Vector3(4, 2, 2));
        return go;
    }

    [Test]
    public void ObjectsOutOfViewAreDeactivatedAndDestroyingTheManagerStopsCulling()
    {
        StartLibrary();
        // Destroying the manager before culling starts must print no exception.
        Object.Destroy(CullingManager.Instance.gameObject);
        Assert.That(Output, Does.Not.Contain("Exception"));
        var camera = new GameObject("camera").AddComponent<Camera>();
        var inView = WithRenderer("in view", 0, 10);
        var outOfView = WithRenderer("out of view", 20, 10);
        // With a negative x scale, the expected radius is still 2.236.
        outOfView.transform.localScale = new Vector3(-1, 1, 1);
        var behind = WithRenderer("behind", 0, -10);
        var pointLight = Place("point light", 30, 5);
        // The point light's expected radius is its range of 3, and the object with no renderer or
        // light gets a radius of 1.
        pointLight.AddComponent<Light>().range = 3;
        var directional = Place("directional light", 0, 5);
        directional.AddComponent<Light>().type = LightType.Directional;
        var bare = Place("bare", 40, 1);
        var objects = new List<GameObject> { inView, outOfView, behind, pointLight, directional, bare };
        var manager = CullingManager.Instance;

        manager.StartCoroutine(manager.RunCulling(objects));
        // Runs 31 frames of 0.1 s each before the results are checked.
        Frames(31);

        Assert.That(objects.Select(o => (bool)o.GetComponent<Cullable>()), Is.EqualTo(new[] { true, true, true, true, false, true }));
        Assert.That(manager.cullablesRadius, Is.EqualTo(new[] { 2.236f, 2.236f, 2.236f, 3f, 1f }).Within(0.001f));
        Assert.That(camera.fieldOfView, Is.EqualTo(60));
        Assert.That(new[] { inView, outOfView, behind, pointLight, bare }.Select(o => o.activeSelf), Is.EqualTo(new[] { true, false, true, true, true }));
        Assert.That(Output, Does.Contain("evt index:1 becomeVisible:False becomeInvisible:True"));
        // Only the object to the side, at index 1, raises an event; the object behind the camera
        // at z = -10 stays active and raises none.
        Assert.That(Output, Does.Not.Contain("evt index:2"));
        Object.Destroy(manager.gameObject);
        // Widening the field of view after the manager is gone must not reactivate the culled
        // object.
        camera.fieldOfView = 179;
        Frames(2);
        Assert.That(outOfView.activeSelf, Is.False);
        Assert.That(objects.Select(o => o.GetComponent<Cullable>()).Where(c => c).Select(c => c.enabled), Is.All.False);
    }
}

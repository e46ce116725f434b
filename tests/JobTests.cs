/*
 * Drives the example scene through the static engine and checks flight, aim, turret, projectiles,
 * damage, pause and the thrust meter. xUnit builds a new class instance for each fact, so each
 * fact gets a fresh ExampleScene, starting from an emptied scene at time 0. Run holds the mouse at
 * the centre of the 1920×1080 screen, so the camera ray goes straight along the ship's forward
 * axis; facts that aim elsewhere pass their own pixel to scene.Run. Every frame is 1/60 s, so
 * frame counts in the facts are exact timings.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// A test a job, on the example's scene; one class, so they run in turn on the shared engine.
public class JobTests
{
    readonly ExampleScene scene = new ExampleScene();

    /// <summary>
    /// At pixel (960, 540) both screen offsets in ScreenPointToRay are 0, so the ray's direction is
    /// the camera's forward.
    /// </summary>
    void Run(int frames, params KeyCode[] keys) => scene.Run(frames, 960, 540, keys);

    [Fact]
    public void FlyRampsThrustDrivesVelocityAndSteersUnlessPaused()
    {
        Transform ship = scene.Ship.transform;
        Run(600, KeyCode.W);
        // 600 frames are 10 s of W, enough to reach the maxVelocity of 20 given in AddPlayer,
        // checked to one decimal place.
        Assert.Equal(20f, scene.Ship.GetComponent<Rigidbody>().velocity.z, 1);
        // The mouse sits at the top-right corner while S and A are held for 0.5 s.
        scene.Run(30, 1920, 1080, KeyCode.S, KeyCode.A);
        Assert.Equal(0.5f, scene.Ship.Thrust, 2);
        Assert.True(ship.forward.y > 0 && ship.forward.x > 0 && ship.right.y > 0);
        Run(1, KeyCode.Escape);
        var (rotation, look) = (ship.rotation, scene.Ship.LookPosition);
        // Escape has set timeScale to 0, which makes deltaTime 0, so moving the mouse and holding
        // D for 30 frames must leave rotation and look point unchanged.
        scene.Run(30, 0, 0, KeyCode.D);
        Assert.Equal((rotation, look), (ship.rotation, scene.Ship.LookPosition));
    }

    [Fact]
    public void AimLooksAtTheFirstColliderOnTheMaskElse1000UnitsAlongTheRay()
    {
        // The ray passes the ship's own collider, off the mask.
        Run(1);
        // The ray starts at (0, 1, -10) along +z and passes 1 unit above the target's centre at z
        // 50. It meets the radius-2.5 sphere at z = 50 − √(6.25 − 1) ≈ 47.709.
        Assert.Equal(50 - Mathf.Sqrt(2.5f * 2.5f - 1), scene.Ship.LookPosition.z, 3);
        scene.Run(1, 0, 0);
        // Pixel (0, 0) aims low and left, missing the target, so the look point lies 1000 units
        // along the ray from the camera.
        Assert.Equal(1000f, (scene.Ship.LookPosition - scene.Ship.GetComponentInChildren<Camera>().transform.position).magnitude, 0);
    }

    [Fact]
    public void TurretTurnsInYawAndPitchOnlyAndFiresOncePerCooldown()
    {
        scene.Run(60, 1400, 800, KeyCode.Mouse0);
        var (pivot, gun) = (scene.Pivot.localRotation, scene.Gun.localRotation);
        Assert.True((pivot * Vector3.forward).x > 0.1f && (gun * Vector3.forward).y > 0.1f);
        Assert.Equal(0f, (pivot * Vector3.up - Vector3.up).magnitude + (gun * Vector3.right - Vector3.right).magnitude, 4);
        // With one shot per 0.2 s (12 frames) and the first on frame 13, four shots fit in 60
        // frames.
        Assert.Equal(4, scene.MuzzleFlash.plays);
    }

    [Fact]
    public void ProjectileFliesToTheTargetStopsOnItAndIsRemovedASecondLaterOrDiesAtTheEndOfItsLifetime()
    {
        // The first shot leaves on frame 13, after the 0.2 s cooldown.
        Run(13, KeyCode.Mouse0);
        Transform projectile = Engine.All<Projectile>().Single().transform;
        Vector3 start = projectile.position;
        Run(1);
        // At speed 100 a single frame of 1/60 s moves the projectile 100/60 ≈ 1.667 units.
        Assert.Equal(100 / 60f, (projectile.position - start).magnitude, 3);
        Run(40);
        // The distance 2.5 equals the target's collider radius, so the projectile has stopped on
        // the sphere's surface.
        Assert.Equal(2.5f, (projectile.position - scene.Target.transform.position).magnitude, 2);
        Assert.Equal((0, 1), (scene.ProjectilesInFlight, projectile.GetComponent<UnityEngine.VFX.VisualEffect>().plays));
        Run(61);
        Assert.Empty(Engine.All<Projectile>());

        // Firing at pixel (0, 0) misses. The 2 s lifetime is 120 frames: the shot is still flying
        // after 120 frames and gone after 122.
        scene.Run(1, 0, 0, KeyCode.Mouse0);
        scene.Run(119, 0, 0);
        Assert.Equal(1, scene.ProjectilesInFlight);
        scene.Run(2, 0, 0);
        Assert.Equal(0, scene.ProjectilesInFlight);
    }

    [Fact]
    public void EachHitTakesTheWeaponsDamageUntilTheTargetIsDeadAndNoLongerFlies()
    {
        var healths = Enumerable.Range(0, 300).Select(frame => { Run(1, KeyCode.Mouse0); return scene.Target.Health; }).ToList();
        // Each hit takes 25 from 100, and Distinct keeps each health value once, in the order
        // seen.
        Assert.Equal(new[] { 100f, 75, 50, 25, 0 }, healths.Distinct());
        Run(30, KeyCode.W);
        // Input is global, so W is held for both players, yet the dead target's thrust stays 0.
        Assert.True(scene.Ship.Thrust > 0 && scene.Target.Thrust == 0);
    }

    [Fact]
    public void EscapePausesAndEscapeAgainResumes()
    {
        Run(1, KeyCode.Escape);
        Assert.True(scene.UI.IsPaused && Time.timeScale == 0 && !scene.MainWindow.gameObject.activeSelf && scene.PauseWindow.gameObject.activeSelf);
        // A frame without keys releases Escape, so the next Escape counts as a new GetKeyDown.
        Run(1);
        Run(1, KeyCode.Escape);
        Assert.True(!scene.UI.IsPaused && Time.timeScale == 1 && scene.MainWindow.gameObject.activeSelf && !scene.PauseWindow.gameObject.activeSelf);
    }

    [Fact]
    public void ThrustMeterFillIsTheBackgroundWidthTimesThrust()
    {
        Run(27, KeyCode.W);
        // 27 frames are 0.45 s of W. A thrust of 0.45 makes the fill 90 of the background's 200.
        Assert.Equal(200 * 0.45f, scene.ThrustMeterFill.rectTransform.sizeDelta.x, 1);
    }
}

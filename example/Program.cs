// The host's part: builds the scene the editor would hold, and runs frames on typed input (README).
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.VFX;
using static System.Reflection.BindingFlags;

var scene = new ExampleScene();
// Loops until ReadLine gives null at the end of input, since null fails the pattern. Each line
// holds frames, mouse x, mouse y and then key names: "60 960 540 W Mouse0" runs 60 frames with the
// mouse at the screen centre, holding W and Mouse0. A bad number or an unknown key name throws,
// and so does a line of fewer than three words.
while (Console.ReadLine()?.Split(' ') is string[] words)
{
    scene.Run(int.Parse(words[0]), float.Parse(words[1]), float.Parse(words[2]), words[3..].Select(Enum.Parse<KeyCode>).ToArray());
    Console.WriteLine($"time {Time.time:F2} ship {scene.Ship.transform.position} thrust {scene.Ship.Thrust:F2} look {scene.Ship.LookPosition} " +
        $"health {scene.Ship.Health} target {scene.Target.Health} flying {scene.ProjectilesInFlight} paused {scene.UI.IsPaused} " +
        $"fill {scene.ThrustMeterFill.rectTransform.sizeDelta.x:F1}");
}

public class ExampleScene
{
    /// <summary>
    /// Selects layer 8 alone. The target sits on layer 8 and the ship on layer 0, so rays cast with
    /// this mask skip the ship's own collider.
    /// </summary>
    static readonly LayerMask TargetMask = 1 << 8;
    public Player Ship, Target;
    public Transform Pivot, Gun;
    public VisualEffect MuzzleFlash;
    public UIManager UI;
    public Image MainWindow, PauseWindow, ThrustMeterFill;

    public ExampleScene()
    {
        // The GameObject constructor adds the object to Engine.scene. Making the prefab before the
        // clear keeps it out of frames and out of All, while Instantiate can still copy it.
        Transform prefab = new GameObject().transform;
        // A new scene from time 0, without the prefab.
        Engine.scene.Clear();
        Time.time = 0;
        var projectile = Add<Projectile>(prefab, new
        {
            meshRenderer = Add<MeshRenderer>(prefab), trailRenderer = Add<TrailRenderer>(prefab),
            trailVFX = Add<VisualEffect>(prefab), hitVFX = Add<VisualEffect>(prefab),
        });
        Ship = AddPlayer(0, 0);
        Target = AddPlayer(50, 8);

        // The weapon sits 1 above the ship, with the pivot on it, the gun 0.2 above the pivot and
        // the muzzle 1 ahead of the gun, each offset in its parent's frame.
        Transform weapon = AddChild(Ship.transform, 1), muzzle;
        Pivot = AddChild(weapon);
        Gun = AddChild(Pivot, 0.2f);
        MuzzleFlash = Add<VisualEffect>(muzzle = AddChild(Gun, 0, 1));
        Add<Weapon>(weapon, new
        {
            damage = 25f, cooldown = 0.2f, spread = 1f, speed = 100f, lifetime = 2f,
            projectile, pivot = Pivot, gun = Gun, muzzle, layerMask = TargetMask,
        });

        Transform ui = AddChild(Ship.transform);
        MainWindow = AddImage(ui);
        Image thrustMeterBackground = AddImage(MainWindow.transform, 200);
        ThrustMeterFill = AddImage(thrustMeterBackground.transform);
        PauseWindow = AddImage(ui);
        UI = Add<UIManager>(ui, new { mainWindow = MainWindow, thrustMeterBackground, thrustMeterFill = ThrustMeterFill, pauseWindow = PauseWindow });
        // Comes after every Add, so each script's Awake sees the fields that Add has already set.
        Engine.Awake(Engine.All<MonoBehaviour>());
    }

    static Player AddPlayer(float z, int layer)
    {
        Transform ship = new GameObject { layer = layer }.transform;
        ship.position = new(0, 0, z);
        Add<Rigidbody>(ship);
        // The sphere that rays stop on has radius 2.5. The camera sits 1 above and 10 behind the
        // ship, looking along +z.
        Add<Collider>(ship).radius = 2.5f;
        Add<Camera>(AddChild(ship, 1, -10));
        return Add<Player>(ship, new
        {
            maxHealth = 100f, maxVelocity = 20f, velocityLerpK = 2f, maxAngularVelocity = 1f, angularVelocityLerpK = 4f, lookLayerMask = TargetMask,
        });
    }

    static Transform AddChild(Transform parent, float y = 0, float z = 0)
    {
        Transform child = new GameObject().transform;
        child.parent = parent;
        child.localPosition = new(0, y, z);
        return child;
    }

    static Image AddImage(Transform parent, float width = 0)
    {
        Transform image = AddChild(parent);
        Add<RectTransform>(image).sizeDelta = new(width, 20);
        return Add<Image>(image);
    }

    // Sets [SerializeField] private fields by name, as Unity's loader does.
    static T Add<T>(Transform owner, object fields = null) where T : Component, new()
    {
        T component = owner.gameObject.AddComponent<T>();
        // Each property of the anonymous object sets the private instance field of T with the same
        // name. If T has no such field, GetField returns null and SetValue throws. A null fields
        // object sets nothing.
        foreach (var field in fields?.GetType().GetProperties() ?? [])
            typeof(T).GetField(field.Name, Instance | NonPublic).SetValue(component, field.GetValue(fields));
        return component;
    }

    public void Run(int frames, float x, float y, params KeyCode[] keys)
    {
        // Keys and mouse stay the same for the whole batch. A key's GetKeyDown is therefore true
        // only on the batch's first frame, and not even then if the previous batch ended holding
        // that key.
        for (int i = 0; i < frames; i++)
            Engine.Frame(1 / 60f, new(x, y, 0), keys);
    }

    // A dead projectile has lost its mesh.
    public int ProjectilesInFlight => Engine.All<Projectile>().Count(p => p.GetComponent<MeshRenderer>() != null);
}

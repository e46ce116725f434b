/*
 * Aims a two-part turret at Player.LookPosition each frame, with the pivot turning only in yaw and
 * the gun only in pitch. Holding the left mouse button fires at most once per cooldown through
 * Projectile.Launch, from the muzzle toward the look point, and plays the muzzle flash. Nothing
 * happens without a parent Player or while time is paused.
 */
using UnityEngine;
using UnityEngine.VFX;

public class Weapon : MonoBehaviour
{
    #region Data

    [Header("Stats")]
    [SerializeField]
    private float damage;

    [SerializeField]
    private float cooldown;

    [SerializeField]
    private float spread;

    [SerializeField]
    private float speed;

    [SerializeField]
    private float lifetime;

    [Header("Composition")]
    [SerializeField]
    private Projectile projectile;

    [SerializeField]
    private Transform pivot;

    [SerializeField]
    private Transform gun;

    [SerializeField]
    private Transform muzzle;

    [SerializeField]
    private LayerMask layerMask;

    private Player player;
    private VisualEffect muzzleFlashVFX;
    private float lastShotTime;

    #endregion

    #region Methods

    private void Awake()
    {
        player = GetComponentInParent<Player>();
        muzzleFlashVFX = muzzle.GetComponent<VisualEffect>();
    }
    private void Update()
    {
        if (player == null)
            return;
        if (Time.timeScale == 0)
            return;

        // The aim point is the look position shifted by minus the muzzle's local position, used as
        // a world offset.
        Vector3 offset = Vector3.zero - muzzle.localPosition;
        pivot.LookAt(player.LookPosition + offset, transform.up);
        // Keeping only local y leaves the pivot turning sideways.
        pivot.localEulerAngles = new Vector3(0, pivot.localEulerAngles.y, 0);
        gun.LookAt(player.LookPosition + offset, transform.up);
        // Keeping only local x leaves the gun tilting up and down, so pivot yaw plus gun pitch
        // make up the aim.
        gun.localEulerAngles = new Vector3(gun.localEulerAngles.x, 0, 0);

        // lastShotTime starts at 0, so the first shot waits until Time.time exceeds cooldown; a
        // 0.2 s cooldown allows at most 5 shots per second.
        if (Input.GetKey(KeyCode.Mouse0) && lastShotTime < Time.time - cooldown)
        {
            lastShotTime = Time.time;
            Fire();
        }
    }
    private void Fire()
    {
        // The direction goes to the unshifted look position, and Launch adds the spread.
        Projectile.Launch(projectile, muzzle.position, player.LookPosition - muzzle.position, speed, spread, lifetime, layerMask, damage);
        muzzleFlashVFX.Play();
    }

    #endregion
}

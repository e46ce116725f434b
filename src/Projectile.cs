/*
 * Flies a spawned projectile in a straight line, raycasting over each frame's step so it cannot
 * pass through a collider between frames. On a hit it snaps to the hit point, takes damage off any
 * Player above the hit collider, and dies. Death removes the visible parts, plays the hit effect
 * and destroys the object one second later. Launch is the entry point: it clones a prototype,
 * applies random spread, and sets the speed, lifetime, mask and damage.
 */
using UnityEngine;
using UnityEngine.VFX;

public class Projectile : MonoBehaviour
{
    #region Data

    [Header("Composition")]
    [SerializeField]
    private MeshRenderer meshRenderer;

    [SerializeField]
    private TrailRenderer trailRenderer;

    [SerializeField]
    private VisualEffect trailVFX;

    [SerializeField]
    private VisualEffect hitVFX;

    private Vector3 velocity;
    private float lifetime;
    private LayerMask layerMask;
    private float damage;
    private bool isDead;
    private float awakeTime;

    #endregion

    #region Methods

    private void Awake()
    {
        awakeTime = Time.time;
    }
    private void LateUpdate()
    {
        if (isDead)
            return;

        // awakeTime is set during Instantiate, and lifetime is set later by Launch, before the
        // first LateUpdate reads it.
        if (awakeTime < Time.time - lifetime)
        {
            OnDeath();
            return;
        }

        RaycastHit hit;

        // The ray length equals this frame's travel distance, so only hits within the step count.
        if (Physics.Raycast(transform.position, velocity, out hit, (velocity * Time.deltaTime).magnitude, layerMask))
        {
            // Snapping to the hit point makes hitVFX play where the projectile struck.
            transform.position = hit.point;
            OnCollision(hit);
            OnDeath();
        }
        else
        {
            transform.position += velocity * Time.deltaTime;
        }
    }
    /// <summary>
    /// The visual components go immediately while hitVFX stays to play; isDead stops movement for
    /// the second before the object is destroyed.
    /// </summary>
    private void OnDeath()
    {
        Destroy(meshRenderer);
        Destroy(trailRenderer);
        Destroy(trailVFX);
        Destroy(gameObject, 1.0f);
        hitVFX.Play();

        isDead = true;
    }
    private void OnCollision(RaycastHit hit)
    {
        // Searching parents counts hits on a Player's child colliders.
        Player player = hit.collider.GetComponentInParent<Player>();
        if (player != null)
            player.Health -= damage;
    }
    public static void Launch(Projectile prototype, Vector3 position, Vector3 direction, float speed, float spread, float lifetime, LayerMask layerMask, float damage)
    {
        Projectile projectile =
            Instantiate(prototype.gameObject, position, Quaternion.LookRotation(direction, Vector3.up), null).
            GetComponent<Projectile>();

        // Tilts about a random direction in the x/y Euler plane by up to spread degrees either
        // way; a spread of 5 gives at most 5° off.
        projectile.transform.localEulerAngles +=
            new Vector3(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f), 0).
            normalized * UnityEngine.Random.Range(-spread, spread);

        // Taken after the tilt, so spread changes the flight path.
        projectile.velocity = projectile.transform.forward * speed;
        projectile.lifetime = lifetime;
        projectile.layerMask = layerMask;
        projectile.damage = damage;
    }

    #endregion
}

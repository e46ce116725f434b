/*
 * Steers a Rigidbody from keyboard and mouse each frame: W/S ramp a 0..1 thrust, and the cursor's
 * offset from screen centre plus A/D set a target spin, with both velocities easing toward their
 * targets. A ray from the child camera through the cursor sets LookPosition, which Weapon aims at,
 * and Thrust is published for UIManager's meter. When Health reaches zero the player latches dead
 * and ignores input, and while time is paused it skips aiming and steering.
 */
using System;
using UnityEngine;

public class Player : MonoBehaviour
{
    #region Data

    [Header("Movement")]
    [SerializeField]
    private float maxHealth;

    [Header("Movement")]
    [SerializeField]
    private float maxVelocity;

    [SerializeField]
    private float velocityLerpK;

    [Header("Orientation")]
    [SerializeField]
    private float maxAngularVelocity;

    [SerializeField]
    private float angularVelocityLerpK;

    [Header("Composition")]
    [SerializeField]
    private LayerMask lookLayerMask;

    private Rigidbody rb;
    private Camera cam;
    private float thrust;
    private bool isDead;

    #endregion
    #region Properties

    /// <summary>
    /// The setter clamps at zero, so lethal damage of any size leaves exactly 0 rather than a
    /// negative value.
    /// </summary>
    public float Health
    {
        get => _health;
        set
        {
            if (value > 0)
            {
                _health = value;
            }
            else
            {
                _health = 0;
            }
        }
    }
    private float _health;
    public Vector3 LookPosition { get; private set; }
    public float Thrust { get; private set; }

    #endregion

    #region Methods

    private void Awake()
    {
        rb = GetComponent<Rigidbody>();
        cam = GetComponentInChildren<Camera>();

        Health = maxHealth;
    }
    private void Update()
    {
        // Once dead, LookPosition and Thrust keep their last values.
        if (isDead)
            return;
        if (Health <= 0)
        {
            isDead = true;
            return;
        }

        // UIManager pauses by setting timeScale to 0, so cursor movement over the pause menu does
        // not move the aim.
        if (Time.timeScale == 0)
            return;

        Ray ray = cam.ScreenPointToRay(Input.mousePosition);
        RaycastHit hit;

        // On a miss, the look point falls 1000 units along the cursor ray, so the weapons still
        // have a target.
        if (Physics.Raycast(ray, out hit, 1000, lookLayerMask))
        {
            LookPosition = hit.point;
        }
        else
        {
            LookPosition = ray.GetPoint(1000);
        }

        ControlPosition();
        ControlRotation();

        Thrust = thrust;
    }
    private void ControlPosition()
    {
        // Gives -1, 0 or 1; holding both keys cancels out.
        float input = Convert.ToInt32(Input.GetKey(KeyCode.W)) - Convert.ToInt32(Input.GetKey(KeyCode.S));

        // Thrust moves at most 1 per second, so going from 0 to full takes one second of holding
        // W; the clamp rules out reversing.
        thrust += input * Time.deltaTime;
        thrust = Mathf.Clamp(thrust, 0, 1);

        // Closes velocityLerpK * deltaTime of the gap each frame, e.g. 2 at 60 fps closes about
        // 3.3%.
        rb.velocity = Vector3.Lerp(rb.velocity, transform.forward * (thrust * maxVelocity), velocityLerpK * Time.deltaTime);
    }
    private void ControlRotation()
    {
        // Offset is measured in thirds of the screen: 150 px above centre on a 900 px screen gives
        // 150 / 297 ≈ 0.505.
        float yInput = (Input.mousePosition.y - Screen.height * 0.5f) / (Screen.height * 0.33f);
        float xInput = (Input.mousePosition.x - Screen.width * 0.5f) / (Screen.width * 0.33f);
        float rollInput = Convert.ToInt32(Input.GetKey(KeyCode.A)) - Convert.ToInt32(Input.GetKey(KeyCode.D));
        // sqrt(|v|) * v is a signed |v|^1.5 that dampens small offsets (0.505 becomes about 0.36);
        // the clamp gives the full rate beyond a third of the screen.
        Vector3 eulerInput =
            transform.forward * rollInput +
            transform.right * -Mathf.Clamp(Mathf.Sqrt(Mathf.Abs(yInput)) * yInput, -1, 1) +
            transform.up * Mathf.Clamp(Mathf.Sqrt(Mathf.Abs(xInput)) * xInput, -1, 1);

        // Axes come from transform vectors, so this is a world-space spin like rb.angularVelocity,
        // eased the same way as velocity.
        rb.angularVelocity = Vector3.Lerp(rb.angularVelocity, eulerInput * maxAngularVelocity, angularVelocityLerpK * Time.deltaTime);
    }

    #endregion
}

/*
 * Drives a body that rises on taps and sinks each physics step, links a scene Animator's speed
 * parameter to how fast it falls, and scatters debris particles on hits. Tap builds upward
 * velocity. FixedUpdate applies and decays that velocity, eases speed and emission rates, and
 * clamps height between TopBound and BottomBound. LateUpdate tilts the body by its vertical
 * velocity. Collisions on layer 31 fire OnHit and start debris chosen by object name, while layer
 * 29 objects are hidden and scored.
 */
using UnityEngine;

public class TrainmanController : MonoBehaviour
{
    private Rigidbody _body;

    public UnityEngine.UI.Text Counter;
    private float velo;

    public Animator Scene;
    public bool Activated = false;
    private tk2dSpriteAnimator _tkanimator;

    public FlappyGame Game;

    public UnityEngine.Events.UnityEvent OnHit = new UnityEngine.Events.UnityEvent();

    public float TopBound = 4.37f;
    public float BottomBound = -4.05f;

    private float _speed = 2f;
    private Vector3 startPosition;

    public ParticleSystem Dust;
    public ParticleSystem Bricks;
    public ParticleSystem Concrete;
    public ParticleSystem Wood;
    public ParticleSystem Car;
    public ParticleSystem Nuts;
    public ParticleSystem Bolts;
    public ParticleSystem Springs;

    void Awake()
    { 
        // With vSync off, the 60 fps target takes effect.
        QualitySettings.vSyncCount = 0;
        Application.targetFrameRate = 60;
    }
 
    void OnEnable()
    {        
        _body = GetComponent<Rigidbody>();
        _tkanimator = GetComponent<tk2dSpriteAnimator>();

        startPosition = transform.localPosition;
    }

    /// <summary>
    /// A tap cancels any fall, then adds 0.4 up to a cap of 4, so from -2 one tap gives 0.4; the
    /// first tap also lets FixedUpdate start moving the body.
    /// </summary>
    public void Tap()
    {
        if (velo < 0)
            velo = 0;

        velo += 0.4f;
        if (velo > 4f)
            velo = 4f;

        Activated = true;
    }

    /// <summary>
    /// Caps the scene at half speed; FixedUpdate then climbs _speed back by 0.01 per step, so 0.5
    /// reaches 1 in 50 steps while not falling fast.
    /// </summary>
    public void Collide()
    {
        if (Scene.GetFloat("speed") > 0.5f)
        { 
            Scene.SetFloat("speed",0.5f);
            _speed = 0.5f;
        }
    }

    void FixedUpdate()
    {
        // Until the first tap the body eases back to its start position and nothing else runs.
        if (!Activated)
            transform.localPosition = Vector3.Lerp(transform.localPosition, startPosition, Time.deltaTime * 4);
        if (_body == null || !Activated)
            return;

        // Falling faster than 3.5 drains _speed by 0.01 per step toward 0; otherwise it refills
        // toward 1.
        if (velo < -3.5)
        {
            _speed -= 0.01f;
            if (_speed < 0f)
                _speed = 0f;
        } else
        {
            _speed += 0.01f;
            if (_speed > 1f)
                _speed = 1f;
        }

        // The Animator parameter eases toward _speed rather than jumping.
        var lerp = Mathf.Lerp(Scene.GetFloat("speed"), _speed, Time.deltaTime);
        Scene.SetFloat("speed", lerp);
        _body.velocity = new Vector3(0f, velo, 0);
        
        // Velocity is applied before this decay, so a tap from rest applies 0.4, then 0.2, then 0,
        // and reaches the -4 cap 20 steps later.
        velo -= 0.2f;
        if (velo < -4f)
            velo = -4f;

        // The sprite animation stops when nearly halted.
        if (_speed < 0.1f)
            _tkanimator.Stop();
        else
            _tkanimator.Play();

        // Dust stays off unless the bottom clamp below turns it on again in this same step.
        if (Dust != null)
        {
            Dust.enableEmission = false;
        }

        // Each debris rate falls by 1 per step, so a hit's 40 dies out after 40 steps and 20 after
        // 20.
        if (Bricks != null && Bricks.emissionRate > 0)
        {
            Bricks.emissionRate -= 1f;
        }

        if (Car != null && Car.emissionRate > 0)
        {
            Car.emissionRate -= 1f;
        }

        if (Concrete != null && Concrete.emissionRate > 0)
        {
            Concrete.emissionRate -= 1f;
        }

        if (Wood != null && Wood.emissionRate > 0)
        {
            Wood.emissionRate -= 1f;
        }

        if (Bolts != null && Bolts.emissionRate > 0)
        {
            Bolts.emissionRate -= 1f;
        }

        if (Nuts != null && Nuts.emissionRate > 0)
        {
            Nuts.emissionRate -= 1f;
        }

        if (Springs != null && Springs.emissionRate > 0)
        {
            Springs.emissionRate -= 1f;
        }

        if (transform.localPosition.y >= TopBound)
        {
            transform.localPosition = new Vector3(transform.localPosition.x, TopBound, transform.localPosition.z);
        }

        // Touching the bottom kicks up dust scaled by speed, e.g. 40 × 0.5 = 20 at half speed.
        if (transform.localPosition.y <= BottomBound)
        {
            transform.localPosition = new Vector3(transform.localPosition.x, BottomBound, transform.localPosition.z);

            if (Dust != null)
            {
                Dust.enableEmission = true;
                Dust.emissionRate = 40f * _speed;
            }
        }    
    }

    void LateUpdate()
    {
        // Tilt in degrees is vertical velocity × 5 × speed: rising at 4 at full speed tilts 20.
        transform.localRotation = Quaternion.Euler(
            transform.localRotation.eulerAngles.x
            , transform.localRotation.eulerAngles.y
            , _body.velocity.y * 5f * _speed);
    }

    void OnCollisionEnter(Collision hit)
    {
        // Any layer 31 hit fires OnHit; the object's name picks which debris starts, and each
        // named obstacle also sets Car debris to 20.
        if (hit.gameObject.layer == 31)
        {
            OnHit.Invoke();

            if (hit.gameObject.name == "BrickWall" && Bricks != null)
            {  
                Bricks.emissionRate = 40f;
                if (Car != null)
                    Car.emissionRate = 20f;
            }

            if (hit.gameObject.name == "Wood" && Wood != null)
            {  
                Wood.emissionRate = 40f;
                if (Car != null)
                    Car.emissionRate = 20f;
            }

            if (hit.gameObject.name == "Concrete" && Concrete != null)
            {  
                Concrete.emissionRate = 40f;
                if (Car != null)
                    Car.emissionRate = 20f;
            }

            if (hit.gameObject.name == "Car" && Car != null)
            {  
                Car.emissionRate = 20f;
                if (Nuts != null)
                    Nuts.emissionRate = 20f;
                if (Bolts != null)
                    Bolts.emissionRate = 20f;
                if (Springs != null)
                    Springs.emissionRate = 20f;
            }
        }

        // Layer 29 objects are hidden on contact and add to the score when Game is set.
        if (hit.gameObject.layer == 29)
         {
            hit.gameObject.SetActive(false);

            if (Game != null)
                Game.IncrementScore();
          }
    }
}

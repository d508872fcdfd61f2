/*
 * On receiving Fire, pushes the owner's rigidbody sideways, or forward when forwardBoost is set,
 * for dodgeTime seconds. It also spins the owner's graphics or cockpit through a full roll and
 * plays sound, shake and effect. The component stays disabled between dodges, so FixedUpdate runs
 * only while a force is active: Fire enables it and FixedUpdate disables it when time runs out.
 * rate is the cooldown between dodges, and a positive maxAmmo limits the number of uses.
 */
using System.Collections;
using UnityEngine;

public class AeroDodge : MonoBehaviour
{
   public float dodgeForce = 1000f;
   public float dodgeTime = 1f;
   public float rate = 1f;
   public int maxAmmo = -1;
   public Transform owner;
   public AnimationCurve forceCurve;
   public bool forwardBoost = false;
   public bool screenShake = false;
   [Tooltip("Use the roll input as well as yaw input when deciding which way to dodge")]
   public bool useRoll = false;
   public AudioClip sound;
   public GameObject effect;

   [HideInInspector]
   public int ammo;

   private float lastDodge;
   private Vector3 activeForce;
   private FlightController controller;
   private AudioSource audioSource;

   public float reloadCooldown
   {
      get
      {
         // Seconds left before the next dodge: (1 - elapsed/rate) * rate equals rate minus
         // elapsed, clamped to [0, rate]. For example, with rate 1 and 0.3 s elapsed, it returns
         // 0.7.
         float cooldown = (1 - (Time.time - lastDodge) / rate) * rate;
         return Mathf.Clamp(cooldown, 0, rate);
      }
   }

   void Start()
   {
      // Disabled from the start, so no force is applied until the first Fire.
      this.enabled = false;
      ammo = maxAmmo;
      audioSource = GetComponent<AudioSource>();

   }

   void Fire()
   {
      if (controller == null)
      {
         controller = owner.GetComponentInChildren<FlightController>();
      }

      if (Time.time - lastDodge < rate)
      {
         return;
      }

      // A maxAmmo of zero or less means unlimited dodges, and ammo is only spent when it is
      // positive.
      if (maxAmmo > 0)
      {
         if (ammo <= 0)
         {
            return;
         }
         else
         {
            ammo--;
         }
      }

      Vector3 right = owner.right;
      Vector3 up = owner.up;

      float pitch = 0;
      float roll = 0;
      float yaw = 0;
      if (controller != null)
      {
         var stick = controller.GetCurrentStick();
         pitch = stick.y;
         roll = stick.x;
         yaw = controller.input.GetAxis("Yaw");
      }

      // Roll input adds to yaw and the sum is clamped to [-1, 1], so full yaw plus full roll still
      // counts as 1.
      if (useRoll)
      {
         yaw += roll;
         yaw = Mathf.Clamp(yaw, -1, 1);
      }

      // A forward boost applies dodgeForce undivided and skips the twirl.
      if (forwardBoost)
      {
         this.enabled = true;
         lastDodge = Time.time;
         activeForce = owner.forward * dodgeForce;
         DoEffects();
         return;
      }
      else
      {
         // With no sideways input, the dodge defaults to the right.
         if (yaw == 0)
         {
            yaw = 1;
         }
      }


      if (yaw != 0)
      {
         this.enabled = true;
         lastDodge = Time.time;
         // Only the sign of the input matters, and the force is divided by dodgeTime. For example,
         // 1000 / 0.5 gives 2000 toward the right or left.
         yaw = Mathf.Sign(yaw);
         float force = yaw * (dodgeForce / dodgeTime);
         activeForce = right * force;
         DoEffects();
         DoTwirl(yaw);

      }
   }

   void FixedUpdate()
   {
      if (Time.time - lastDodge > dodgeTime)
      {
         activeForce = Vector3.zero;
         this.enabled = false;
         return;
      }

      // The force is scaled by fixedDeltaTime on each physics step until dodgeTime has elapsed.
      owner.GetComponent<Rigidbody>().AddForce(activeForce * Time.fixedDeltaTime);

   }

   void AttachTo(Transform newOwner)
   {
      owner = newOwner;
      // Removes this object's own "graphics" child, which must exist or Find returns null and the
      // call throws.
      Destroy(transform.Find("graphics").gameObject);
   }

   void DoTwirl(float direction)
   {
      bool cockpit = false;
      if(controller != null && controller.flightCamera != null)
      {
         cockpit = controller.flightCamera.mode == EFlightCameraMode.Cockpit;

         // In cockpit view with the cockpitDodge option off, the camera does not spin.
         if (cockpit && !GameSettings.options.cockpitDodge)
         {
            return;
         }
      }


      Transform graphics = owner.Find("graphics");;
      if (cockpit && GameSettings.options.cockpitDodge)
      {
         graphics = owner.Find("cockpit");
      }
      Transform t = graphics;
      Hashtable twirlHash = new Hashtable();
      // The spin lasts slightly less than rate, so it finishes before another dodge is allowed.
      // Stopping the old tween and resetting the rotation keeps an interrupted spin from leaving a
      // tilt.
      twirlHash.Add("time", rate - 0.02f);
      // A positive (rightward) direction rolls by -360 about Z.
      twirlHash.Add("amount", new Vector3(0, 0, 360 * -direction));
      twirlHash.Add("easetype", iTween.EaseType.easeOutCubic);
      iTween.Stop(t.gameObject);
      t.localRotation = Quaternion.identity;
      iTween.RotateAdd(t.gameObject, twirlHash);
   }

   void DoEffects()
   {
      audioSource.PlayOneShot(sound);

      if (screenShake && controller != null)
      {
         controller.flightCamera.Shake(0.5f, dodgeTime);
      }

      if (effect != null)
      {
         var clonedEffect = Instantiate(effect, transform.position, transform.rotation);
         clonedEffect.transform.parent = transform;
      }
   }

}

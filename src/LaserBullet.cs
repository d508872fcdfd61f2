/*
 * Turns a Bullet into a beam parented to its owner, drawn by a child LineRenderer along local
 * forward to the bullet's range. Hits are sphere-cast once at start or on every physics step, and
 * each hit gets an impact point and damage; the beam can fade and is destroyed after duration.
 */
using UnityEngine;

[RequireComponent(typeof(Bullet))]
public class LaserBullet : MonoBehaviour {

	public float duration = 1f;
    public float beamRadius = 0.5f;
	public bool oneHit = false;
    public bool fadeOut = false;
    public Color beamColor;

    LineRenderer beamLine;
	Bullet bullet;
	float fireTime;
    float totalDamage;

	// Use this for initialization
	void Start () {
		bullet = GetComponent<Bullet>();
        beamLine = GetComponentInChildren<LineRenderer>();

        transform.parent = bullet.owner.transform;
        totalDamage = bullet.damage;

        var beamEnd = Vector3.forward * bullet.range;
        beamLine.SetPosition(0, Vector3.zero);
        beamLine.SetPosition(1, beamEnd);
        beamLine.SetColors(beamColor, beamColor);

        if (oneHit) {
			HitScan();
		}
		fireTime = Time.time;
		Destroy(gameObject, duration);
	}

    void Update() {
        if (fadeOut) {
            // Alpha falls linearly with age: with duration 1, alpha is 0.75 at 0.25 s after
            // firing.
            var s = (Time.time - fireTime) / duration;
            var alpha = 1f - s;
            var c = beamColor;
            c.a = alpha;
            beamLine.SetColors(c, c);
        }
    }
	
    void FixedUpdate() {
		if(!oneHit) {
			HitScan();
		}
	}

	void HitScan() {
		Ray ray = new Ray(transform.position, transform.forward);
		RaycastHit[] hits;
		// Every collider along the range except the owner's own object is damaged on each cast.
		hits = UnityEngine.Physics.SphereCastAll(ray, beamRadius, bullet.range);

		foreach (var hit in hits) {
			// skip anything we own
			if (hit.collider.gameObject == bullet.owner) {
				continue;
			}
			bullet.SetImpactPoint(hit.point);
			bullet.ApplyDamage(hit.collider.gameObject);
		}

        var beamEnd = Vector3.forward * bullet.range;
        beamLine.SetPosition(1, beamEnd);
	}

}

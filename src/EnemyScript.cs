/*
 * Steers a walking enemy along the bridge segments and then to a final waypoint, tracks how long
 * it has been off the ground, and switches it to a victory state when it touches a trigger tagged
 * enemy_target. Update picks the next segment ahead and turns and pushes the rigidbody only while
 * a downward sphere cast finds ground. It counts airborne seconds otherwise. crossed() sets
 * victory, disables child colliders, plays a victory clip and schedules deathTime, after which
 * Update calls disappear. Other behaviours can slow or stop the walk through speedMultiplier, or
 * react to the first touchdown through MsgEnemyLanded.
 */
using System;
using UnityEngine;

public class EnemyScript : EnemyBase
{
public float speed;
public float acceleration;
public float anim_speed_factor;
public float disappearAfterVictoryTime;
[NonSerialized]
public bool victory;
/// <summary>
/// Index of the first bridge segment whose x is not greater than the enemy's; it is only ever
/// increased, so passed segments are not targeted again.
/// </summary>
protected int target_segment;
public float maxFlyingTime;
[NonSerialized]
public float speedMultiplier = 1f;
/// <summary>
/// -1 means the enemy has never touched ground; after that it is 0 while grounded and counts
/// seconds while airborne.
/// </summary>
protected float flyingTime = -1f;

/// <summary>
/// Removes each direction's component along axis and returns the angle between them in degrees,
/// negative when their cross product points against axis; e.g. forward (0,0,1) to right (1,0,0)
/// around up gives cross (0,1,0), so +90.
/// </summary>
protected float AngleAroundAxis(Vector3 dirA, Vector3 dirB, Vector3 axis)
{
dirA -= Vector3.Project(dirA, axis);
dirB -= Vector3.Project(dirB, axis);
float angle = Vector3.Angle(dirA, dirB);
return angle * (Vector3.Dot(axis, Vector3.Cross(dirA, dirB)) < 0f ? -1f : 1f);
}
private void Update()
{
if (PauseControl.instance.gamePaused)
{
return;
}
base.Update();
try
{
if (base.rigidbody != null)
{
Vector3 velocity = base.rigidbody.velocity;
velocity.y = 0f;
// Walk clip speed follows horizontal speed, capped at 2; e.g. speed 3 with factor 0.5 plays at
// 1.5.
this.anim["walk"].speed = Mathf.Min(velocity.magnitude * this.anim_speed_factor, 2f);
}
}
catch (UnityException unityException)
{
print(unityException);
}
// Flying time only grows after a first landing, so this fires only once the enemy has landed and
// then stays airborne past 70% of maxFlyingTime; e.g. 2 s kills after 1.4 s. A negative
// maxFlyingTime turns it off.
if (this.alive && this.maxFlyingTime >= 0f && this.flyingTime > this.maxFlyingTime * 0.7f)
{
base.die(true);
}
if (this.alive)
{
if (this.victory)
{
this.FaceScreen();
if (PauseControl.instance.UnpausedTime >= this.deathTime)
{
base.disappear(true);
}
}
else
{
// Skips every segment with a greater x, so the target lies at or beyond the enemy in the direction
// of decreasing x. Past the last segment, targetWaypoint is used.
while (this.target_segment < this.bridge.num_segments && base.transform.position.x < this.bridge.segments[this.target_segment].transform.position.x)
{
this.target_segment++;
}
Vector3 toTarget = (this.target_segment >= this.bridge.num_segments ? this.targetWaypoint.transform.position : this.bridge.segments[this.target_segment].transform.position) - base.transform.position;
if (base.rigidbody.useGravity)
{
toTarget.y = 0f;
}
toTarget.Normalize();
Vector3 desiredVelocity = toTarget * this.speed * this.difficultyMultiplier * this.speedMultiplier;
Vector3 velocityChange = desiredVelocity - base.rigidbody.velocity;
if (base.rigidbody.useGravity)
{
velocityChange.y = 0f;
}
float turnAngle = this.AngleAroundAxis(base.transform.forward, toTarget, Vector3.up);
RaycastHit raycastHit = new RaycastHit();
if (Physics.SphereCast(base.transform.position + (Vector3.up * 2f * this.collRadius), this.collRadius, Vector3.down, out raycastHit, 2f * this.collRadius, 8192))
{
if ((this.difficultyMultiplier * this.speedMultiplier) != 0f)
{
base.rigidbody.angularVelocity = (Vector3.up * turnAngle) * Time.deltaTime;
base.rigidbody.AddForce(velocityChange * this.acceleration * Time.deltaTime * 10f, ForceMode.VelocityChange);
}
// MsgEnemyLanded is sent only on the first ground contact, while flyingTime still holds -1.
if (this.flyingTime == -1f)
{
base.SendMessage("MsgEnemyLanded", this, SendMessageOptions.DontRequireReceiver);
}
this.flyingTime = 0f;
}
else if (this.flyingTime != -1f)
{
this.flyingTime += Time.deltaTime;
}
}
}
}

/// <summary>
/// Turns the body toward -Vector3.forward at five times the walking turn rate and pushes against
/// its velocity to bring it to rest. flyingTime is reset so the airborne kill in Update cannot fire
/// during victory.
/// </summary>
protected void FaceScreen()
{
Vector3 velocity = -base.rigidbody.velocity;
if (base.rigidbody.useGravity)
{
velocity.y = 0f;
}
float turnAngle = this.AngleAroundAxis(base.transform.forward, -Vector3.forward, Vector3.up);
base.rigidbody.angularVelocity = (Vector3.up * turnAngle * 5f) * Time.deltaTime;
base.rigidbody.AddForce(velocity * this.acceleration * Time.deltaTime * 10f, ForceMode.VelocityChange);
this.flyingTime = 0f;
}

private void OnTriggerEnter(Collider col)
{
if (this.alive && !this.victory && col.gameObject.CompareTag("enemy_target"))
{
this.crossed();
}
}

protected void crossed()
{
if (this.deductsLife && !TutorialControl.instance.IsInTutorial())
{
GameControl.instance.EnemyCrossed();
}
this.victory = true;
TutorialControl.instance.OnEnemyCrossed();

// All child colliders are switched off, then the root collider is turned back on.
Collider[] childColliders = base.gameObject.GetComponentsInChildren<Collider>();
for (int i = 0; i < childColliders.Length; i++)
{
childColliders[i].enabled = false;
}
base.collider.enabled = true;
if (this.anim["victory"] != null)
{
this.anim.CrossFade("victory", 0.5f);
}
else if (base.GetComponent<JetpackEnemy>() == null)
{
this.anim.Blend("walk", 0f, 0.5f);
}
if (this.anim["victory_ver2"] != null)
{
this.anim.CrossFade("victory_ver2");
}
// Uses unpaused time, so a pause does not shorten the victory pose.
base.deathTime = PauseControl.instance.UnpausedTime + this.disappearAfterVictoryTime;
int soundIndex = UnityEngine.Random.Range(0, this.victorySounds.Length);
base.soundEmitter.PlayOneShot(this.victorySounds[soundIndex]);
}
}

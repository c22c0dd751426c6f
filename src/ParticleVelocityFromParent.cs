/*
 * Each frame, gives the particle emitter the parent rigidbody's velocity scaled by dampening, or
 * stops emission once that rigidbody is gone.
 */
using UnityEngine;

[System.Serializable]
public partial class ParticleVelocityFromParent : MonoBehaviour {
    public Rigidbody rb;
    public ParticleEmitter emit;
    public float dampening;

    public virtual void Start() {
        rb = transform.parent.gameObject.rigidbody;
        emit = particleEmitter;
    }
    public virtual void Update () {
        if (rb != null) emit.worldVelocity = rb.velocity * dampening;
        else {
            emit.emit = false;
            // Disabling this component stops further Update calls, so this shutdown runs only
            // once.
            this.enabled = false;
        }
    }
}

using UnityEngine;

public class Destination : MonoBehaviour {
    public Animator animator;
    public Collider sphereCollider;
    public GameObject body;
    public ParticleSystem particles;
    public float gizmosSphereRadius = 1.35f;
    public float gizmosGroundDistance = 8f;
    public TextManager promptText;
    public string promptMessage = "";
    public AudioSource checkpointPassedSound;

    // Start is called before the first frame update
    void Start() {
        if (GameManager.Instance.currentDestination != this) {
            Deactivate();
        }
    }

    void OnTriggerEnter(Collider col) {
        if (col.CompareTag("Player") && GameManager.Instance.currentDestination == this) {

            /*
             * STATE::
             * Player enters the sphere collider of the current active (destination) point which starts a coroutine to disable the object
             * and enable the next destination point.
            */

            checkpointPassedSound.Play();

            particles.playbackSpeed = 40f;
            particles.Stop();

            Invoke(nameof(Deactivate), 1f);
            GameManager.Instance.SetNextDestination();
            if (promptText) {
                promptText.FadeInText(promptMessage);
            }
        }
    }

    public void Deactivate() {
        sphereCollider.enabled = false;
        animator.enabled = false;
        particles.playbackSpeed = 1f;
        particles.Play();
        body.SetActive(false);
    }

    public void Activate() {
        body.SetActive(true);
        animator.enabled = true;
        sphereCollider.enabled = true;
    }

    void OnDrawGizmosSelected() {

        /*
            BLUE : GIZMOS SPHERE
            RED SPHERE : LANDING GIZMOS
            GREEN : GIZMOS TRANSPARENT SPHERE
        */

        Gizmos.color = Color.blue;
        Gizmos.DrawWireSphere(transform.position, gizmosSphereRadius);

        Gizmos.color = Color.green;
        Gizmos.DrawSphere(transform.position, 1.5f);

        Gizmos.color = Color.red; // LANDING GIZMOS
        Gizmos.DrawSphere(transform.position - Vector3.up * gizmosGroundDistance, 0.5f);


    }
}

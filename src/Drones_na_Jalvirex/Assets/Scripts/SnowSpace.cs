using UnityEngine;

public class SnowSpace : MonoBehaviour {
	public Transform player;
	Vector3 position;

	// Start is called before the first frame update
	void Awake() {
		position = transform.position;
		SnapToPlayerPosition();
	}

	// Update is called once per frame
	void Update() {
		SnapToPlayerPosition();
	}

	[ContextMenu("Snap To Player Position")]
	public void SnapToPlayerPosition() {
		position.x = player.position.x;
		position.y = player.position.y;
		position.z = player.position.z;
		transform.position = position;
	}
}

/*
 * Moves a cursor object to follow the mouse in world space and keeps the system cursor hidden.
 * Awake sets a static instance, through which other scripts show or hide the cursor's image and
 * arrow.
 */
using UnityEngine;
using UnityEngine.UI;

public class CustomMouseCursor : MonoBehaviour {

    public float zOffset = 90f;
    public Image cursorImage;
    public GameObject arrowObject;
    [HideInInspector]
    public static CustomMouseCursor Instance;
    public Vector2 offset;

    void Awake() {
        Instance = this;
        Cursor.visible = false;
    }

    // Update is called once per frame
    void Update() {

        // MOVE IMAGE
        Vector3 mousePosition = Input.mousePosition + (Vector3)offset;
        // The z value sets how far from the camera ScreenToWorldPoint places the cursor.
        mousePosition.z = zOffset;
        transform.position = Camera.main.ScreenToWorldPoint(mousePosition);

        if (Cursor.visible) {
            Cursor.visible = false;
        }
    }

    public void HideMouseCursor() {
        if (cursorImage) {
            cursorImage.enabled = false;
        }
        if (arrowObject) {
            arrowObject.SetActive(false);
        }
    }

    public void ShowMouseCursor() {
        if (cursorImage) {
            cursorImage.enabled = true;
        }
        if (arrowObject) {
            arrowObject.SetActive(true);
        }
    }
}

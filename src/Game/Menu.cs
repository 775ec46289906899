/*
 * Switches the menu between panels so only one shows at a time, plays an optional select sound,
 * and passes scene loads to the level manager. Start shows the custom cursor, then resets the menu
 * to the first panel.
 */
using System.Collections.Generic;
using UnityEngine;

public class Menu : MonoBehaviour {
    public List<GameObject> panels;
    public GameObject firstPanelActive;
    public AudioSource selectSound;
    bool selecting = false;

    // Start is called before the first frame update
    void Start() {
        CustomMouseCursor.Instance.ShowMouseCursor();
        Init();
    }

    public void SelectSound() {
        if (selectSound) {
            selectSound.Play();
        }
    }

    public void Quit() {
        Application.Quit();
    }

    public void ToScene(int index) {
        if (!selecting) {
            if (selectSound) {
                selectSound.Play();
            }
            LevelManager.Instance.LoadScene(index);
        }
    }

    public void ToPanel(GameObject panel) {
        if (!selecting) {
            if (selectSound) {
                selectSound.Play();
            }
            // Every listed panel is hidden first, so the chosen one ends up the only visible one.
            foreach (var p in panels) {
                p.SetActive(false);
            }
            panel.SetActive(true);
        }
    }

    public void Init() {
        foreach (var p in panels) {
            p.SetActive(false);
        }
        if (firstPanelActive) {
            firstPanelActive.SetActive(true);
        }
    }

    [ContextMenu("FindPanels")]
    public void FindPanels() {
        var newPanels = GameObject.FindGameObjectsWithTag("Panel");
        for (int i = 0; i < newPanels.Length; i++) {
            var go = newPanels[i];
            // Skips panels already in the list, so repeated runs from the context menu add no
            // duplicates; only active tagged objects are found.
            if (!panels.Exists(elem => elem == go)) {
                panels.Add(go);
            }
        }
    }
}

// Stand-in for Unity UI (Slider, Image), TextMeshPro (TextMeshProUGUI) and Cinemachine (virtual camera and its noise), written for this game.
// They keep the state that the scripts set; nothing is drawn.
using UnityEngine;

namespace UnityEngine.UI {
    public class Slider : Behaviour {
        float v;
        public float value { get => v; set => v = Mathf.Clamp(value, 0, 1); }
    }

    public class Image : Behaviour { }
}

namespace TMPro {
    public class TextMeshProUGUI : Behaviour {
        public string text = "";
        public Color color = Color.white;
    }
}

namespace Cinemachine {
    public class CinemachineVirtualCamera : Behaviour {
        public T GetCinemachineComponent<T>() => GetComponent<T>();
    }

    public class CinemachineBasicMultiChannelPerlin : Behaviour {
        public float m_AmplitudeGain, m_FrequencyGain;
    }
}

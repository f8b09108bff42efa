// Stand-in for the Unity engine: renderers, materials, meshes, the animator and sound, written for
// this project so that the game's scripts build and run without Unity. Nothing is drawn; the
// speaker logs each clip it plays.
using System.Collections.Generic;

namespace UnityEngine {

    public class Renderer : Component {
        public bool enabled = true;
    }

    public class SpriteRenderer : Renderer {
        public bool flipX;
    }

    public class Material : Object {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();
        internal Renderer owner;

        public Material(string name) {
            this.name = name;
        }

        public Material(Material source) {
            name = source.name;
            properties = new Dictionary<string, object>(source.properties);
        }

        public void SetColor(string propertyName, Color value) {
            properties[propertyName] = value;
        }

        public void SetFloat(string propertyName, float value) {
            properties[propertyName] = value;
        }
    }

    public class MeshRenderer : Renderer {
        public Material sharedMaterial;

        // As in Unity, the first use makes a copy of the shared material for this renderer alone.
        public Material material {
            get {
                if (sharedMaterial.owner != this) {
                    sharedMaterial = new Material(sharedMaterial) { owner = this };
                }
                return sharedMaterial;
            }
            set { sharedMaterial = value; }
        }
    }

    public class Mesh : Object {
        public Vector3[] vertices;
        public int[] triangles;
        public Color[] colors;
    }

    public class MeshFilter : Component {
        public Mesh mesh;
    }

    public class Animator : Behaviour {
        private Dictionary<string, float> parameters;

        private Dictionary<string, float> Parameters {
            get { return parameters ?? (parameters = new Dictionary<string, float>()); }
        }

        public void SetTrigger(string name) {
            Parameters[name] = 1;
        }

        public void ResetTrigger(string name) {
            Parameters[name] = 0;
        }

        public void SetFloat(string name, float value) {
            Parameters[name] = value;
        }
    }

    public class AudioClip : Object {
    }

    public class AudioSource : Behaviour {
        // The speaker: each clip played is logged by name.
        public void PlayOneShot(AudioClip clip) {
            Debug.Log("Sound: " + clip.name);
        }
    }
}

namespace UnityStandardAssets.ImageEffects {
    // Stand-in for the Standard Assets' MotionBlur image effect: nothing is drawn here.
    public class MotionBlur : UnityEngine.MonoBehaviour {
    }
}

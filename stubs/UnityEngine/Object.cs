// Stand-in for the Unity engine: objects, the scene hierarchy and cloning, written for this
// project so that the game's scripts build and run without Unity.
using System.Collections.Generic;

namespace UnityEngine {

    public class Object {
        internal bool destroyed;
        private string objectName;

        public virtual string name {
            get { return objectName; }
            set { objectName = value; }
        }

        private static bool Alive(Object o) {
            return !ReferenceEquals(o, null) && !o.destroyed;
        }

        // As in Unity, a destroyed object compares equal to null and converts to false.
        public static implicit operator bool(Object o) {
            return Alive(o);
        }

        public static bool operator ==(Object a, Object b) {
            if (!Alive(a) || !Alive(b)) {
                return Alive(a) == Alive(b);
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) {
            return !(a == b);
        }

        public override bool Equals(object other) {
            return ReferenceEquals(this, other);
        }

        public override int GetHashCode() {
            return base.GetHashCode();
        }

        // The whole GameObject of the original is cloned, and the clone's matching object returned.
        public static T Instantiate<T>(T original) where T : Object {
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            GameObject copy = Clone(source, null);
            copy.name = source.name + "(Clone)";
            if (original is GameObject) {
                return (T)(Object)copy;
            }
            return (T)(Object)copy.components[source.components.IndexOf((Component)(Object)original)];
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object {
            T copy = Instantiate(original);
            Transform root = copy is GameObject go ? go.transform : ((Component)(Object)copy).transform;
            root.position = position;
            root.rotation = rotation;
            return copy;
        }

        private static GameObject Clone(GameObject source, Transform parent) {
            GameObject copy = new GameObject(source.name);
            copy.layer = source.layer;
            copy.tag = source.tag;
            copy.SetActive(source.activeSelf);
            Transform from = source.transform, to = copy.transform;
            to.localPosition = from.localPosition;
            to.localRotation = from.localRotation;
            to.localScale = from.localScale;
            to.SetParentKeepingLocal(parent);
            foreach (var c in source.components) {
                if (!(c is Transform)) {
                    // Each component is a memberwise copy, so its reference fields still point at
                    // the original's objects, whereas Unity redirects references within the cloned
                    // hierarchy to the clones.
                    copy.Attach(c.Clone());
                }
            }
            for (int i = 0; i < from.childCount; ++i) {
                Clone(from.GetChild(i).gameObject, to);
            }
            return copy;
        }

        // Both remove the object at once: a GameObject with its children, or a single component.
        public static void Destroy(Object o) {
            // Unity delays the actual destruction until after the current Update loop, but here
            // the object is detached and marked at once.
            if (o is GameObject go) {
                go.transform.SetParentKeepingLocal(null);
                go.MarkDestroyed();
            } else if (o is Component c) {
                c.gameObject.components.Remove(c);
                c.destroyed = true;
            } else if (o != null) {
                o.destroyed = true;
            }
            Engine.Forget();
        }

        public static void DestroyImmediate(Object o) {
            Destroy(o);
        }

        public static T[] FindObjectsOfType<T>() where T : Component {
            var found = new List<T>();
            foreach (var go in Engine.objects) {
                // Only the first T on each GameObject is found, while Unity's FindObjectsOfType
                // returns every matching component.
                T c = go.GetComponent<T>();
                if (c != null && go.activeInHierarchy) {
                    found.Add(c);
                }
            }
            return found.ToArray();
        }
    }

    public sealed class GameObject : Object {
        internal readonly List<Component> components = new List<Component>();
        private bool active = true;
        public int layer;
        public string tag = "Untagged";

        public Transform transform { get; private set; }

        public GameObject() : this("New Game Object") {
        }

        public GameObject(string name) {
            this.name = name;
            transform = AddComponent<Transform>();
            Engine.objects.Add(this);
        }

        public T AddComponent<T>() where T : Component, new() {
            T c = new T();
            Attach(c);
            return c;
        }

        internal void Attach(Component c) {
            c.gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour b) {
                b.started = false;
                Engine.behaviours.Add(b);
            }
            if (c is BoxCollider2D box) {
                Engine.colliders.Add(box);
            }
        }

        public T GetComponent<T>() where T : class {
            foreach (var c in components) {
                if (c is T t) {
                    return t;
                }
            }
            return null;
        }

        public void SetActive(bool value) {
            // No OnEnable or OnDisable is called here, unlike Unity when a GameObject's active
            // state changes.
            active = value;
        }

        public bool activeSelf {
            get { return active; }
        }

        public bool activeInHierarchy {
            get { return active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        internal void MarkDestroyed() {
            destroyed = true;
            foreach (var c in components) {
                c.destroyed = true;
            }
            for (int i = 0; i < transform.childCount; ++i) {
                transform.GetChild(i).gameObject.MarkDestroyed();
            }
        }

        public static GameObject Find(string name) {
            foreach (var go in Engine.objects) {
                if (go.name == name && go.activeInHierarchy) {
                    return go;
                }
            }
            return null;
        }
    }

    public class Component : Object {
        public GameObject gameObject { get; internal set; }

        public Transform transform {
            get { return gameObject.transform; }
        }

        // A component's name is its GameObject's name.
        public override string name {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        public T GetComponent<T>() where T : class {
            return gameObject.GetComponent<T>();
        }

        // A copy of every field, for a clone of the GameObject.
        internal Component Clone() {
            Component c = (Component)MemberwiseClone();
            c.destroyed = false;
            return c;
        }
    }

    public class Behaviour : Component {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour {
        internal bool started;
    }

    public class Transform : Component {
        private Transform parentTransform;
        private readonly List<Transform> children = new List<Transform>();

        private Vector3 position0;
        private Quaternion rotation0 = Quaternion.identity;
        private Vector3 scale0 = new Vector3(1, 1, 1);

        // The world position, rotation and scale, kept until this or a parent changes.
        private bool cached;
        private Vector3 worldPosition;
        private Quaternion worldRotation;
        private Vector3 worldScale;

        public Vector3 localPosition {
            get { return position0; }
            set { position0 = value; Changed(); }
        }

        public Quaternion localRotation {
            get { return rotation0; }
            set { rotation0 = value; Changed(); }
        }

        public Vector3 localScale {
            get { return scale0; }
            set { scale0 = value; Changed(); }
        }

        // As in Unity, a new parent keeps the world position and rotation.
        public Transform parent {
            get { return parentTransform; }
            set {
                Vector3 p = position;
                Quaternion r = rotation;
                SetParentKeepingLocal(value);
                position = p;
                rotation = r;
            }
        }

        internal void SetParentKeepingLocal(Transform value) {
            if (parentTransform != null) {
                parentTransform.children.Remove(this);
            }
            parentTransform = value;
            if (value != null) {
                value.children.Add(this);
            }
            Changed();
        }

        private void Changed() {
            // A transform that is not cached has no cached children.
            if (cached) {
                cached = false;
                foreach (var child in children) {
                    child.Changed();
                }
            }
        }

        private Transform World() {
            if (!cached) {
                worldPosition = position0;
                worldRotation = rotation0;
                worldScale = scale0;
                if (parentTransform != null) {
                    Transform p = parentTransform.World();
                    worldPosition = p.worldPosition + p.worldRotation * Vector3.Scale(p.worldScale, position0);
                    worldRotation = p.worldRotation * rotation0;
                    worldScale = Vector3.Scale(p.worldScale, scale0);
                }
                cached = true;
            }
            return this;
        }

        public Vector3 position {
            get { return World().worldPosition; }
            set {
                if (parentTransform == null) {
                    localPosition = value;
                } else {
                    Transform p = parentTransform.World();
                    Vector3 v = Quaternion.Inverse(p.worldRotation) * (value - p.worldPosition);
                    localPosition = new Vector3(v.x / p.worldScale.x, v.y / p.worldScale.y, v.z / p.worldScale.z);
                }
            }
        }

        public Quaternion rotation {
            get { return World().worldRotation; }
            set { localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
        }

        public Vector3 lossyScale {
            get { return World().worldScale; }
        }

        public int childCount {
            get { return children.Count; }
        }

        public Transform GetChild(int index) {
            return children[index];
        }

        public void Rotate(float x, float y, float z) {
            localRotation = localRotation * Quaternion.Euler(x, y, z);
        }
    }
}

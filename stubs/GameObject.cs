// Stand-in for UnityEngine.GameObject: components, active state, tags.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> comps = new List<Component>();
        internal bool self = true, asset, keep, waiting = Player.inside == 0;
        /// <summary>
        /// This stub accepts any tag but null, whether the project defines it or not.
        /// </summary>
        string _tag = "Untagged";
        // The engine refuses a tag the project doesn't define, and null is never one.
        public string tag { get { return _tag; } set { _tag = value ?? throw new ArgumentNullException(nameof(tag), "Tag is not defined."); } }

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            Add(typeof(Transform));
            Player.objects.Add(this);
        }

        public Transform transform { get { return (Transform)comps[0]; } }
        public bool activeSelf { get { return self; } }
        public bool activeInHierarchy { get { Transform p = transform.parent; return self && (p == null || p.gameObject.activeInHierarchy); } }

        public void SetActive(bool value)
        {
            if (self == value) return;
            self = value;
            Player.Refresh(this);
        }

        public Renderer renderer { get { return GetComponent<Renderer>(); } }
        public T GetComponent<T>() { return comps.OfType<T>().FirstOrDefault(); }

        // The components of the type on this object and all below it, active or not, parents first.
        internal IEnumerable<T> Tree<T>()
        {
            return comps.OfType<T>().Concat(transform.kids.ToArray().SelectMany(k => k.gameObject.Tree<T>()));
        }

        public T AddComponent<T>() where T : Component
        {
            Component c = Add(typeof(T));
            (c as MonoBehaviour)?.Refresh();
            return (T)c;
        }

        internal Component Add(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            comps.Add(c);
            if (c is MonoBehaviour b) Player.behaviours.Add(b);
            return c;
        }

        /// <summary>
        /// A tag that no object carries gives an empty array here, while Unity throws for a tag the
        /// project doesn't define.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) { return Player.SceneObjects.Where(g => g.tag == tag).ToArray(); }
    }
}

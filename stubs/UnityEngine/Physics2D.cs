// Stand-in for the Unity engine (UnityEngine): a plain 2D physics step. Root bodies move by
// velocity, force, mass and drag; boxes that start to overlap get enter messages; there is no
// collision response. Not Unity's code; written from the game's calls.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Rigidbody2D : Component
    {
        Vector2 velocity_;
        public float mass = 1;
        public float drag;
        public bool isKinematic;
        [System.NonSerialized]
        Vector2 force;
        [System.NonSerialized]
        Vector2? moveTo;
        [System.NonSerialized]
        internal bool sleeping;

        public Vector2 velocity
        {
            get { return velocity_; }
            set
            {
                velocity_ = value;
                sleeping = false;
            }
        }

        public void AddForce(Vector2 force)
        {
            this.force += force;
            sleeping = false;
        }

        /// <summary>
        /// A force along the body's own axes.
        /// </summary>
        public void AddRelativeForce(Vector2 relativeForce)
        {
            AddForce(transform.rotation * (Vector3)relativeForce);
        }

        /// <summary>
        /// Moves the body there in the next physics step.
        /// </summary>
        public void MovePosition(Vector2 position)
        {
            moveTo = position;
        }

        public void WakeUp()
        {
            sleeping = false;
        }

        internal void Step(float dt)
        {
            if (moveTo.HasValue)
            {
                transform.position = new Vector3(moveTo.Value.x, moveTo.Value.y, transform.position.z);
                moveTo = null;
                return;
            }
            // A kinematic body stays put in this stub even when it has a velocity, unlike Unity,
            // where a kinematic Rigidbody2D still moves by its velocity.
            if (isKinematic || sleeping)
            {
                return;
            }
            // This stub applies no gravity, unlike Unity, which adds Physics2D.gravity times
            // gravityScale to each dynamic body.
            velocity_ = (velocity_ + force / mass * dt) * (1 / (1 + dt * Mathf.Max(0, drag)));
            force = Vector2.zero;
            transform.position += (Vector3)(velocity_ * dt);
            sleeping = velocity_.magnitude < 1e-4f;
        }
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger;

        /// <summary>
        /// The world box around the collider, turned with its transform.
        /// </summary>
        public virtual Bounds bounds
        {
            get { return new Bounds(transform.position, Vector3.zero); }
        }

        public Rigidbody2D attachedRigidbody
        {
            get { return transform.root.GetComponent<Rigidbody2D>(); }
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1, 1);
        public Vector2 offset;

        public override Bounds bounds
        {
            get
            {
                var b = new Bounds(transform.TransformPoint(offset), Vector3.zero);
                for (int i = 0; i < 4; i++)
                {
                    var corner = new Vector3(offset.x + size.x * (i % 2 - 0.5f), offset.y + size.y * (i / 2 - 0.5f), 0);
                    b.Encapsulate(transform.TransformPoint(corner));
                }
                return b;
            }
        }
    }

    public class Collision2D
    {
        public Collider2D collider;

        public GameObject gameObject { get { return collider.gameObject; } }
    }

    public static class Physics2D
    {
        internal static readonly HashSet<(Collider2D, Collider2D)> contacts = new HashSet<(Collider2D, Collider2D)>();

        /// <summary>
        /// Moves root bodies, then sends OnTriggerEnter2D (where either is a trigger) or
        /// OnCollisionEnter2D to both objects of each pair of boxes that began to overlap. Boxes of
        /// one body (one root) and pairs with no body are left out.
        /// </summary>
        internal static void Step()
        {
            var active = Host.SceneObjects().Where(g => g.activeInHierarchy).ToList();
            foreach (Rigidbody2D body in active.Where(g => g.transform.parent == null).Select(g => g.GetComponent<Rigidbody2D>()).Where(b => b))
            {
                body.Step(Time.fixedDeltaTime);
            }
            var colliders = active
                .SelectMany(g => g.GetComponents<Collider2D>()).Where(c => c.enabled)
                .Select(c => (collider: c, bounds: c.bounds, root: c.transform.root, body: c.attachedRigidbody)).ToList();
            var now = new HashSet<(Collider2D, Collider2D)>();
            var began = new List<(Collider2D, Collider2D)>();
            for (int i = 0; i < colliders.Count; i++)
            {
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    var a = colliders[i];
                    var b = colliders[j];
                    if (a.root != b.root && (a.body || b.body) && a.bounds.Intersects(b.bounds))
                    {
                        var pair = (a.collider, b.collider);
                        now.Add(pair);
                        if (!contacts.Contains(pair))
                        {
                            began.Add(pair);
                        }
                    }
                }
            }
            contacts.Clear();
            contacts.UnionWith(now);
            // This stub sends only the enter messages, unlike Unity, which also sends
            // OnCollisionStay2D, OnCollisionExit2D, OnTriggerStay2D and OnTriggerExit2D.
            foreach (var (a, b) in began)
            {
                if (!a || !b || !a.enabled || !b.enabled || !a.gameObject.activeInHierarchy || !b.gameObject.activeInHierarchy)
                {
                    continue;
                }
                if (a.isTrigger || b.isTrigger)
                {
                    Enter(a, "OnTriggerEnter2D", b);
                    Enter(b, "OnTriggerEnter2D", a);
                }
                else
                {
                    Enter(a, "OnCollisionEnter2D", new Collision2D { collider = b });
                    Enter(b, "OnCollisionEnter2D", new Collision2D { collider = a });
                }
            }
        }

        static void Enter(Collider2D to, string message, object argument)
        {
            foreach (MonoBehaviour m in to.GetComponents<MonoBehaviour>())
            {
                if (to.gameObject.activeInHierarchy)
                {
                    Host.Send(m, message, argument);
                }
            }
        }
    }
}

// Stand-in for Unity's 2D physics (part of the engine): gravity on bodies, circles against each
// other and against static boxes, contact and trigger messages. Plain: no rotation, no friction.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Rigidbody2D : Component
    {
        public float mass = 1f;
        public bool isKinematic;
        public Vector2 velocity;
        internal Vector2 force;

        // A force, applied over the next physics step.
        public void AddForce(Vector2 force) => this.force += force;
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger;
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1f, 1f);
    }

    public class Collision2D
    {
        public GameObject gameObject;
        public Transform transform;
        internal Collision2D(Collider2D other){ gameObject = other.gameObject; transform = other.transform; }
    }

    public static class Physics2D
    {
        public static Vector2 gravity = new Vector2(0f, -9.81f);
        static HashSet<(Collider2D, Collider2D)> contacts = new HashSet<(Collider2D, Collider2D)>();

        public static void Simulate(float step)
        {
            var colliders = Engine.objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<Collider2D>()).Where(c => c.enabled).ToList();
            foreach(var body in colliders.Select(Body).Where(b => b)){
                body.velocity += (gravity + body.force / body.mass) * step;
                body.force = Vector2.zero;
                Move(body, body.velocity * step);
            }
            var circles = colliders.OfType<CircleCollider2D>().ToList();
            var walls = colliders.Where(c => c is BoxCollider2D && !c.isTrigger).ToList();
            var touching = new HashSet<(Collider2D, Collider2D)>();
            for(int i = 0; i < 4; i++){
                for(int a = 0; a < circles.Count; a++){
                    foreach(var b in circles.Skip(a + 1).Concat(walls)){ Separate(circles[a], b, touching); }
                }
            }
            foreach(var (a, b) in touching.Where(t => !contacts.Contains(t)).ToList()){
                Collide(a, b);
                Collide(b, a);
            }
            contacts = touching;
            foreach(var zone in colliders.Where(c => c is BoxCollider2D && c.isTrigger)){
                foreach(var c in circles.Where(c => c.gameObject.activeInHierarchy && Penetration(c, zone, out _) > 0f)){
                    // Sent only to the trigger's object, with no Rigidbody2D needed; Unity also
                    // sends OnTriggerStay2D to the other collider's object and needs a body on one
                    // of them.
                    Engine.SendMessage(zone.gameObject, "OnTriggerStay2D", c);
                }
            }
        }

        // A moving body, or null for a kinematic or missing one.
        static Rigidbody2D Body(Collider2D c)
        {
            var body = c.GetComponent<Rigidbody2D>();
            // Kinematic bodies are never moved here; Unity still moves a kinematic body by its
            // velocity, ignoring only gravity and forces.
            return body && !body.isKinematic ? body : null;
        }

        static void Move(Rigidbody2D body, Vector2 delta)
        {
            if(body){
                Vector2 p = body.transform.position;
                body.transform.position = p + delta;
            }
        }

        static void Collide(Collider2D a, Collider2D b)
        {
            if(a.gameObject.activeInHierarchy && b.gameObject.activeInHierarchy){
                // Sent even when neither collider has a moving body; Unity by default reports
                // collisions only when a dynamic body is involved.
                Engine.SendMessage(a.gameObject, "OnCollisionEnter2D", new Collision2D(b));
            }
        }

        // Pushes an overlapping pair apart by mass and stops their approach.
        static void Separate(CircleCollider2D a, Collider2D b, HashSet<(Collider2D, Collider2D)> touching)
        {
            float depth = Penetration(a, b, out var n);
            if(depth < -0.01f){
                return;
            }
            touching.Add((a, b));
            Rigidbody2D ra = Body(a), rb = Body(b);
            float wa = ra ? 1f / ra.mass : 0f, wb = rb ? 1f / rb.mass : 0f;
            if(depth <= 0f || wa + wb == 0f){
                return;
            }
            Move(ra, n * (depth * wa / (wa + wb)));
            Move(rb, n * (-depth * wb / (wa + wb)));
            float approach = Vector2.Dot((ra ? ra.velocity : Vector2.zero) - (rb ? rb.velocity : Vector2.zero), n);
            if(approach < 0f){
                if(ra){ ra.velocity -= n * (approach * wa / (wa + wb)); }
                if(rb){ rb.velocity += n * (approach * wb / (wa + wb)); }
            }
        }

        // How deep circle a overlaps b, and the direction that pushes a out of it.
        static float Penetration(CircleCollider2D a, Collider2D b, out Vector2 n)
        {
            Vector2 p = a.transform.position, c = b.transform.position, d = p - c;
            if(b is CircleCollider2D circle){
                n = d.magnitude > 0f ? d / d.magnitude : Vector2.up;
                return a.radius + circle.radius - d.magnitude;
            }
            var half = ((BoxCollider2D)b).size * 0.5f;
            var e = d - new Vector2(Math.Clamp(d.x, -half.x, half.x), Math.Clamp(d.y, -half.y, half.y));
            if(e.magnitude > 0f){
                n = e / e.magnitude;
                return a.radius - e.magnitude;
            }
            // The centre is inside the box: out by the nearest side.
            float x = half.x - Math.Abs(d.x), y = half.y - Math.Abs(d.y);
            n = x < y ? new Vector2(d.x < 0f ? -1f : 1f, 0f) : new Vector2(0f, d.y < 0f ? -1f : 1f);
            return a.radius + Math.Min(x, y);
        }
    }
}

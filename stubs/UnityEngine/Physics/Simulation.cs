// Stand-in for Unity's physics step: gravity, wheels, box contacts (sequential impulses), integration and trigger messages.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Simulation
    {
        /// <summary>
        /// Gravity here is a fixed 9.81 straight down, unlike Unity, which uses the settable
        /// Physics.gravity (same default). Friction is a fixed 0.6, or Stick between bodies resting
        /// on each other, whatever the colliders' physics materials, which Unity combines instead.
        /// </summary>
        private const float Gravity = 9.81f, Margin = .02f, Slop = .005f, Friction = .6f, Stick = 10f, RollingResistance = .015f;
        private const int Iterations = 10;
        private static HashSet<(Collider, Collider)> _touching = new();

        private sealed class Body
        {
            public Rigidbody rb;
            public bool dynamic;
            public int index, wheels;
            public float invMass;
            public Vector3 invInertia, comLocal, com, v, w;
            public Quaternion rot;
            public readonly List<Shape> shapes = new();

            public Vector3 InvI(Vector3 t) => rot * Vector3.Scale(invInertia, Quaternion.Inverse(rot) * t);
            public Vector3 PointVelocity(Vector3 p) => v + Vector3.Cross(w, p - com);

            public float InvMassAt(Vector3 p, Vector3 d)
            {
                if (!dynamic) return 0f;
                var r = p - com;
                return invMass + Vector3.Dot(d, Vector3.Cross(InvI(Vector3.Cross(r, d)), r));
            }

            public void Impulse(Vector3 j, Vector3 p)
            {
                if (!dynamic) return;
                v += j * invMass;
                w += InvI(Vector3.Cross(p - com, j));
            }

            public void Refresh()
            {
                foreach (var s in shapes) s.Refresh();
            }

            public void Clamp()
            {
                if (v.magnitude > rb.maxLinearVelocity) v = v.normalized * rb.maxLinearVelocity;
                if (w.magnitude > rb.maxAngularVelocity) w = w.normalized * rb.maxAngularVelocity;
            }
        }

        private sealed class Shape
        {
            public Collider c;
            public Body body;
            public Obb box;
            public Bounds aabb;

            public void Refresh()
            {
                c.TryGetBox(out box);
                aabb = box.Bounds;
            }
        }

        private sealed class Contact
        {
            public Body a, b;
            public Shape sa, sb;
            public Vector3 n;
            public float mu;
            public readonly List<(Vector3 p, float sep)> points = new();
            public float[] jn;
            public Vector3[] jt;
        }

#pragma warning disable CA2255 // the engine's own hook-up
        [ModuleInitializer]
        internal static void Hook()
        {
            Engine.PhysicsStep += Step;
            Engine.Resetting += () => _touching = new();
        }

        /// <summary>The body's centre of mass (local, unscaled) and the inverse of a box inertia from its colliders.</summary>
        internal static Vector3 MassFrame(Rigidbody rb, out Vector3 invInertia)
        {
            var boxes = new List<Obb>();
            foreach (var c in rb.GetComponentsInChildren<Collider>(true))
                if (c.Live && !c.isTrigger && c.attachedRigidbody == rb && c.TryGetBox(out var box)) boxes.Add(box);
            return MassFrame(rb, boxes, out invInertia);
        }

        private static Vector3 MassFrame(Rigidbody rb, List<Obb> boxes, out Vector3 invInertia)
        {
            var pos = rb.position;
            var inv = Quaternion.Inverse(rb.rotation);
            var sum = Vector3.zero;
            float volume = 0f;
            Bounds local = default;
            for (int k = 0; k < boxes.Count; k++)
            {
                var box = boxes[k];
                for (int i = 0; i < 8; i++)
                {
                    var p = inv * (box.Corner(i) - pos);
                    if (k == 0 && i == 0) local = new Bounds(p, Vector3.zero);
                    else local.Encapsulate(p);
                }
                float v = 8f * box.h.x * box.h.y * box.h.z + 1e-9f;
                sum += inv * (box.c - pos) * v;
                volume += v;
            }
            var s = boxes.Count > 0 ? local.size : Vector3.one;
            float m = rb.mass / 12f;
            // The inertia is that of one solid box the size of all colliders' joint local bounds,
            // carrying the whole mass; Unity builds the inertia tensor from each collider's own
            // shape.
            invInertia = new Vector3(1f / (m * (s.y * s.y + s.z * s.z) + 1e-6f), 1f / (m * (s.x * s.x + s.z * s.z) + 1e-6f),
                1f / (m * (s.x * s.x + s.y * s.y) + 1e-6f));
            return rb.hasCustomCenterOfMass ? rb.customCenterOfMass : volume > 0f ? sum / volume : Vector3.zero;
        }

        /// <summary>
        /// A body inside another body's hierarchy (a hook mount on the rover) does not collide with
        /// it: the stand-in has no layer collision matrix to keep them apart.
        /// </summary>
        private static bool Nested(Body a, Body b) =>
            b != null && (a.rb.transform.IsChildOf(b.rb.transform) || b.rb.transform.IsChildOf(a.rb.transform));

        private static bool Near(in Bounds a, in Bounds b, float margin)
        {
            var d = a.center - b.center;
            var e = a.extents + b.extents;
            return Mathf.Abs(d.x) <= e.x + margin && Mathf.Abs(d.y) <= e.y + margin && Mathf.Abs(d.z) <= e.z + margin;
        }

        private static void Step(float dt)
        {
            var bodies = new Dictionary<Rigidbody, Body>();
            var list = new List<Body>();
            foreach (var rb in Physics.Bodies())
                if (rb.gameObject.activeInHierarchy && !rb.gameObject.isPrefab)
                    list.Add(bodies[rb] = new Body { rb = rb, index = list.Count, dynamic = !rb.isKinematic });

            var shapes = new List<Shape>();
            var wheels = new List<(WheelCollider, Body)>();
            foreach (var (c, _) in Physics.Colliders())
            {
                if (!c.Live) continue;
                var rb = c.attachedRigidbody;
                var body = rb != null && bodies.TryGetValue(rb, out var found) ? found : null;
                if (c is WheelCollider wheel)
                {
                    if (body is { dynamic: true }) wheels.Add((wheel, body));
                    continue;
                }
                // Only colliders that TryGetBox turns into a box take part in contacts and
                // triggers here; Unity collides each shape by its own geometry.
                if (!c.TryGetBox(out _)) continue;
                var shape = new Shape { c = c, body = body };
                shape.Refresh();
                shapes.Add(shape);
                body?.shapes.Add(shape);
            }

            foreach (var b in list)
            {
                var rb = b.rb;
                b.comLocal = MassFrame(rb, b.shapes.Where(s => !s.c.isTrigger).Select(s => s.box).ToList(), out b.invInertia);
                b.rot = rb.rotation;
                b.com = rb.position + b.rot * b.comLocal;
                b.v = rb.linearVelocity;
                b.w = rb.angularVelocity;
                b.wheels = wheels.Count(x => x.Item2 == b);
                if (b.dynamic)
                {
                    b.invMass = 1f / rb.mass;
                    b.v += rb.pendingVelocity;
                    if (rb.useGravity) b.v += Vector3.down * (Gravity * dt);
                    b.w += rb.pendingAngularVelocity + b.InvI(rb.pendingAngularImpulse);
                }
                else b.invInertia = Vector3.zero;
                rb.pendingVelocity = rb.pendingAngularVelocity = rb.pendingAngularImpulse = Vector3.zero;
            }

            var tyres = wheels.Select(x => Wheel(x.Item1, x.Item2, shapes, dt)).Where(t => t != null).ToList();

            // Speed limits first, so bodies riding on a limited one match its final speed.
            foreach (var b in list) b.Clamp();
            var contacts = FindContacts(list, shapes, dt);
            for (int it = 0; it < Iterations; it++)
            {
                foreach (var t in tyres) Grip(t);
                foreach (var c in contacts) Solve(c, dt);
            }
            // Twice, so a package stacked on a riding package rides as well.
            for (int pass = 0; pass < 2; pass++)
                foreach (var c in contacts) Ride(c);

            foreach (var b in list)
            {
                if (!b.dynamic) continue;
                var rb = b.rb;
                b.Clamp();
                b.com += b.v * dt;
                float angle = b.w.magnitude * dt;
                if (angle > 1e-7f) b.rot = (Quaternion.AngleAxis(angle * Mathf.Rad2Deg, b.w.normalized) * b.rot).normalized;
                rb.transform.SetPositionAndRotation(b.com - b.rot * b.comLocal, b.rot);
                rb.linearVelocity = b.v;
                rb.angularVelocity = b.w;
                b.Refresh();
            }

            foreach (var c in contacts) PushApart(c);
            // Only OnTriggerEnter and OnTriggerExit are sent; Unity also sends OnTriggerStay every
            // step and the OnCollision messages, which this step does not send.
            Triggers(list, shapes);
        }

        private static List<Contact> FindContacts(List<Body> list, List<Shape> shapes, float dt)
        {
            var contacts = new List<Contact>();
            foreach (var a in list)
            {
                if (!a.dynamic) continue;
                foreach (var sa in a.shapes)
                {
                    if (sa.c.isTrigger) continue;
                    foreach (var sb in shapes)
                    {
                        var b = sb.body;
                        if (sb.c.isTrigger || b == a || b is { dynamic: true } && b.index < a.index || Nested(a, b)) continue;
                        float margin = Margin + (a.v - (b?.v ?? Vector3.zero)).magnitude * dt;
                        if (!Near(sa.aabb, sb.aabb, margin) || Physics.IsIgnored(sa.c, sb.c)) continue;
                        float sep = Obb.Separation(sa.box, sb.box, out var n);
                        if (sep > margin) continue;
                        // A body resting on another body (not the ground) sticks to it, so cargo rides in the bed.
                        var contact = new Contact { a = a, b = b, sa = sa, sb = sb, n = n, mu = b != null && Mathf.Abs(n.y) > .5f ? Stick : Friction };
                        AddPoints(contact, sa.box, sb.box, margin, sep);
                        contact.jn = new float[contact.points.Count];
                        contact.jt = new Vector3[contact.points.Count];
                        contacts.Add(contact);
                    }
                }
            }
            return contacts;
        }

        /// <summary>Corners of each box inside the other (grown by the margin), each with its own separation along n.</summary>
        private static void AddPoints(Contact c, in Obb a, in Obb b, float margin, float sep)
        {
            var n = c.n;
            float ra = a.Radius(n), rb = b.Radius(n);
            for (int i = 0; i < 8; i++)
            {
                var p = a.Corner(i);
                if (b.Contains(p, margin)) c.points.Add((p, Vector3.Dot(p - b.c, n) - rb));
                var q = b.Corner(i);
                if (a.Contains(q, margin)) c.points.Add((q, Vector3.Dot(a.c - q, n) - ra));
            }
            if (c.points.Count > 0) return;
            // Edge against edge: one point between the boxes.
            var pb = b.ClosestPoint(a.c);
            c.points.Add(((pb + a.ClosestPoint(pb)) * .5f, sep));
        }

        private static void Solve(Contact c, float dt)
        {
            Body a = c.a, b = c.b;
            var n = c.n;
            for (int k = 0; k < c.points.Count; k++)
            {
                var (p, sep) = c.points[k];
                var vr = a.PointVelocity(p) - (b?.PointVelocity(p) ?? Vector3.zero);
                float kn = a.InvMassAt(p, n) + (b?.InvMassAt(p, n) ?? 0f);
                float old = c.jn[k];
                c.jn[k] = Mathf.Max(0f, old + (-Mathf.Max(sep, 0f) / dt - Vector3.Dot(vr, n)) / kn);
                Apply(a, b, n * (c.jn[k] - old), p);

                vr = a.PointVelocity(p) - (b?.PointVelocity(p) ?? Vector3.zero);
                var vt = vr - n * Vector3.Dot(vr, n);
                float speed = vt.magnitude;
                if (speed < 1e-6f) continue;
                var dir = vt / speed;
                var oldT = c.jt[k];
                var newT = oldT - dir * (speed / (a.InvMassAt(p, dir) + (b?.InvMassAt(p, dir) ?? 0f)));
                float max = c.mu * c.jn[k];
                if (newT.magnitude > max) newT = newT.normalized * max;
                c.jt[k] = newT;
                Apply(a, b, newT - oldT, p);
            }
        }

        /// <summary>
        /// A body resting by its weight on a moving body not much lighter (cargo in the bed) takes
        /// that body's motion, so it stays put through turns, bumps and braking.
        /// </summary>
        private static void Ride(Contact c)
        {
            if (c.b == null) return;
            var (rider, support) = c.n.y > .7f ? (c.a, c.b) : c.n.y < -.7f ? (c.b, c.a) : (null, null);
            if (rider is not { dynamic: true } || !rider.rb.useGravity || support.dynamic && support.rb.mass * 4f < rider.rb.mass) return;
            var carried = support.PointVelocity(rider.com);
            if (Mathf.Abs(Vector3.Dot(rider.v - carried, Vector3.up)) > .5f) return;
            rider.v = carried;
            rider.w = support.w;
        }

        private static void Apply(Body a, Body b, Vector3 j, Vector3 p)
        {
            a.Impulse(j, p);
            b?.Impulse(-j, p);
        }

        /// <summary>After moving, what still overlaps is pushed apart, the lighter body the most.</summary>
        private static void PushApart(Contact c)
        {
            float sep = Obb.Separation(c.sa.box, c.sb.box, out var n);
            if (sep >= -Slop) return;
            float wa = c.a.invMass, wb = c.b is { dynamic: true } ? c.b.invMass : 0f;
            var push = n * ((-sep - Slop) * .8f / (wa + wb));
            c.a.rb.transform.position += push * wa;
            c.a.com += push * wa;
            c.a.Refresh();
            if (wb <= 0f) return;
            c.b.rb.transform.position -= push * wb;
            c.b.com -= push * wb;
            c.b.Refresh();
        }

        /// <summary>A grounded wheel's tyre this step: its grip is solved together with the contacts.</summary>
        private sealed class Tyre
        {
            public Body body, under;
            public Vector3 p, fwd, side;
            public float brake, maxLat, jBrake, jLat;

            public Vector3 RelativeVelocity() => body.PointVelocity(p) - (under?.PointVelocity(p) ?? Vector3.zero);

            public void Apply(Vector3 impulse)
            {
                body.Impulse(impulse, p);
                under?.Impulse(-impulse, p);
            }
        }

        /// <summary>
        /// A ray down the suspension finds the ground; the spring and damper hold the body up (the
        /// body's share of weight at the rest point) and the motor pushes along the steered forward.
        /// </summary>
        private static Tyre Wheel(WheelCollider w, Body body, List<Shape> shapes, float dt)
        {
            var t = w.transform;
            var up = t.up;
            var origin = t.position;
            float r = w.radius, travel = w.suspensionDistance, best = r + travel;
            Shape ground = null;
            foreach (var s in shapes)
                if (s.body != body && !s.c.isTrigger && !Nested(body, s.body) && s.box.Ray(origin, -up, 0f, out var d) && d >= 0f && d <= best)
                {
                    best = d;
                    ground = s;
                }
            w.grounded = ground != null;
            if (ground == null)
            {
                w.rpmNow *= .99f;
                w.spin = (w.spin + w.rpmNow * 6f * dt) % 360f;
                return null;
            }
            w.hitDistance = best;
            float compression = r + travel - best;
            var tyre = new Tyre { body = body, under = ground.body, p = origin - up * best };
            var vp = tyre.RelativeVelocity();

            var spring = w.suspensionSpring;
            float weight = body.rb.mass * Gravity / Mathf.Max(1, body.wheels);
            float load = Mathf.Max(0f, weight + spring.spring * (compression - spring.targetPosition * travel) - spring.damper * Vector3.Dot(vp, up));
            var impulse = up * (load * dt);
            // Bump stop: past full compression the wheel does not sink further.
            float vUp = Vector3.Dot(vp, up) + load * dt * body.InvMassAt(tyre.p, up);
            if (compression > travel && vUp < 0f) impulse -= up * (vUp / body.InvMassAt(tyre.p, up));

            tyre.fwd = Vector3.ProjectOnPlane(Quaternion.AngleAxis(w.steerAngle, up) * t.forward, up).normalized;
            tyre.side = Vector3.Cross(up, tyre.fwd);
            w.rpmNow = Vector3.Dot(vp, tyre.fwd) / (2f * Mathf.PI * r) * 60f;
            w.spin = (w.spin + w.rpmNow * 6f * dt) % 360f;

            var ff = w.forwardFriction;
            var sf = w.sidewaysFriction;
            // Tyre grip is a flat cap of extremumValue times stiffness times load, ignoring the
            // rest of the friction curve; Unity's WheelCollider reads its slip curve.
            float maxLong = ff.extremumValue * ff.stiffness * load * dt;
            impulse += tyre.fwd * Mathf.Clamp(w.motorTorque / r * dt, -maxLong, maxLong);
            tyre.brake = Mathf.Min(maxLong, (w.brakeTorque / r + RollingResistance * load) * dt);
            tyre.maxLat = sf.extremumValue * sf.stiffness * load * dt;
            tyre.Apply(impulse);
            return tyre;
        }

        private static void Grip(Tyre t)
        {
            var vp = t.RelativeVelocity();
            float old = t.jBrake;
            t.jBrake = Mathf.Clamp(old - Vector3.Dot(vp, t.fwd) / t.body.InvMassAt(t.p, t.fwd), -t.brake, t.brake);
            var impulse = t.fwd * (t.jBrake - old);
            old = t.jLat;
            t.jLat = Mathf.Clamp(old - Vector3.Dot(vp, t.side) / t.body.InvMassAt(t.p, t.side), -t.maxLat, t.maxLat);
            t.Apply(impulse + t.side * (t.jLat - old));
        }

        private static void Triggers(List<Body> list, List<Shape> shapes)
        {
            var now = new HashSet<(Collider, Collider)>();
            foreach (var body in list)
            foreach (var sa in body.shapes)
            foreach (var sb in shapes)
            {
                if (sb.body == body || sb.body != null && sb.body.index < body.index || !sa.c.isTrigger && !sb.c.isTrigger) continue;
                if (Near(sa.aabb, sb.aabb, 0f) && !Physics.IsIgnored(sa.c, sb.c) && Obb.Separation(sa.box, sb.box, out _) <= 0f)
                    now.Add(Physics.Pair(sa.c, sb.c));
            }
            var before = _touching;
            _touching = now;
            foreach (var (a, b) in before.Where(p => !now.Contains(p)).ToList()) Send(a, b, "OnTriggerExit");
            foreach (var (a, b) in now.Where(p => !before.Contains(p)).ToList()) Send(a, b, "OnTriggerEnter");
        }

        /// <summary>To the scripts on both colliders' objects, and on their bodies' objects when those differ.</summary>
        private static void Send(Collider a, Collider b, string message)
        {
            foreach (var (self, other) in new[] { (a, b), (b, a) })
            {
                Engine.SendMessage(self.gameObject, message, other);
                var rb = self.attachedRigidbody;
                if (rb != null && rb.gameObject != self.gameObject) Engine.SendMessage(rb.gameObject, message, other);
            }
        }
    }
}

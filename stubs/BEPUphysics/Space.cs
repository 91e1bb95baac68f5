// Stand-in for the BEPUphysics engine: a plain space that moves spheres, rests them on static
// meshes and reports first contacts. It is not the engine itself.
using System;
using System.Collections.Generic;
using BEPUphysics.BroadPhaseSystems;
using BEPUphysics.Collidables;
using BEPUphysics.CollisionRuleManagement;
using BEPUphysics.CollisionShapes.ConvexShapes;
using BEPUphysics.Constraints;
using BEPUphysics.Entities;
using BEPUphysics.NarrowPhaseSystems.Pairs;
using BEPUphysics.UpdateableSystems;
using Microsoft.Xna.Framework;

namespace BEPUphysics
{
    /// <summary>
    /// Anything a space holds: entities, static meshes, joints and updateables.
    /// </summary>
    public interface ISpaceObject
    {
        Space Space { get; set; }
    }

    public class ForceUpdater
    {
        public Vector3 Gravity;
    }

    public class Solver
    {
        public List<SolverUpdateable> SolverUpdateables = new List<SolverUpdateable>();
    }

    public struct RayHit
    {
        public Vector3 Location;
        public Vector3 Normal;
        public float T;
    }

    public struct RayCastResult
    {
        public RayHit HitData;
        public BroadPhaseEntry HitObject;
    }

    public class Space : IDisposable
    {
        public ForceUpdater ForceUpdater = new ForceUpdater();
        public Solver Solver = new Solver();

        private List<Entity> m_Entities = new List<Entity>();
        private List<StaticMesh> m_Meshes = new List<StaticMesh>();
        private List<Updateable> m_Updateables = new List<Updateable>();
        private HashSet<(Entity, Entity)> m_Touching = new HashSet<(Entity, Entity)>();

        public void Add(ISpaceObject spaceObject)
        {
            // The engine's Add throws when the object already belongs to a space or is of a type
            // it does not handle; this stub checks neither and sets Space on whatever it is given.
            if (spaceObject is Entity) m_Entities.Add((Entity)spaceObject);
            else if (spaceObject is StaticMesh) m_Meshes.Add((StaticMesh)spaceObject);
            else if (spaceObject is SolverUpdateable) Solver.SolverUpdateables.Add((SolverUpdateable)spaceObject);
            else if (spaceObject is Updateable) m_Updateables.Add((Updateable)spaceObject);
            spaceObject.Space = this;
        }

        public void Remove(ISpaceObject spaceObject)
        {
            if (spaceObject is Entity) m_Entities.Remove((Entity)spaceObject);
            else if (spaceObject is StaticMesh) m_Meshes.Remove((StaticMesh)spaceObject);
            else if (spaceObject is SolverUpdateable) Solver.SolverUpdateables.Remove((SolverUpdateable)spaceObject);
            else if (spaceObject is Updateable) m_Updateables.Remove((Updateable)spaceObject);
            spaceObject.Space = null;
        }

        /// <summary>
        /// This stub takes one step of exactly dt, where the engine splits elapsed time into its
        /// fixed time steps.
        /// </summary>
        public void Update(float dt)
        {
            foreach (Updateable updateable in m_Updateables.ToArray())
            {
                updateable.Update(dt);
            }

            // Every entity here moves as a sphere of its Radius that never rotates, and mesh
            // contact only pushes it out, with no friction or bounce as the engine's materials
            // would give.
            foreach (Entity entity in m_Entities)
            {
                if (!entity.IsDynamic) continue;
                if (entity.IsAffectedByGravity) entity.LinearVelocity += ForceUpdater.Gravity * dt;
                entity.LinearVelocity *= (float)Math.Pow(MathHelper.Clamp(1 - entity.LinearDamping, 0, 1), dt);
                entity.Position += entity.LinearVelocity * dt;
                if (InBroadPhase(entity.CollisionInformation)) RestOnMeshes(entity);
            }

            var touching = new HashSet<(Entity, Entity)>();
            Entity[] entities = m_Entities.ToArray();
            for (int i = 0; i < entities.Length; i++)
            {
                for (int j = i + 1; j < entities.Length; j++)
                {
                    Entity a = entities[i], b = entities[j];
                    // Contact events here come only from entity pairs whose spheres overlap;
                    // touching a static mesh raises none, unlike the engine.
                    if (!InBroadPhase(a.CollisionInformation) || !InBroadPhase(b.CollisionInformation) ||
                        (!a.IsDynamic && !b.IsDynamic) ||
                        Vector3.Distance(a.Position, b.Position) >= a.Radius + b.Radius)
                        continue;
                    touching.Add((a, b));
                    if (m_Touching.Contains((a, b))) continue;
                    // A handler may have taken either entity out of the space already.
                    var pair = new CollidablePairHandler();
                    if (a.Space == this && b.Space == this)
                        a.CollisionInformation.Events.OnInitialCollisionDetected(a.CollisionInformation, b.CollisionInformation, pair);
                    if (a.Space == this && b.Space == this)
                        b.CollisionInformation.Events.OnInitialCollisionDetected(b.CollisionInformation, a.CollisionInformation, pair);
                }
            }
            m_Touching = touching;
        }

        public bool RayCast(Ray ray, Func<BroadPhaseEntry, bool> filter, out RayCastResult result)
        {
            result = new RayCastResult();
            float nearest = float.MaxValue;
            foreach (Entity entity in m_Entities)
            {
                // Entities are ray-tested as spheres of their Radius, whatever shape the engine
                // would give them.
                float? t = ray.Intersects(new BoundingSphere(entity.Position, entity.Radius));
                if (t.HasValue && t.Value < nearest && InBroadPhase(entity.CollisionInformation) && filter(entity.CollisionInformation))
                {
                    nearest = t.Value;
                    Vector3 location = ray.Position + ray.Direction * t.Value;
                    result.HitObject = entity.CollisionInformation;
                    result.HitData = new RayHit { Location = location, Normal = Vector3.Normalize(location - entity.Position), T = t.Value };
                }
            }
            foreach (StaticMesh mesh in m_Meshes)
            {
                for (int i = 0; i + 2 < mesh.Indices.Length; i += 3)
                {
                    RayHit hit;
                    if (Toolbox.FindRayTriangleIntersection(ref ray, nearest, TriangleSidedness.DoubleSided,
                            ref mesh.Vertices[mesh.Indices[i]], ref mesh.Vertices[mesh.Indices[i + 1]], ref mesh.Vertices[mesh.Indices[i + 2]], out hit)
                        && hit.T < nearest && InBroadPhase(mesh) && filter(mesh))
                    {
                        nearest = hit.T;
                        result.HitObject = mesh;
                        result.HitData = hit;
                    }
                }
            }
            return result.HitObject != null;
        }

        public void Dispose()
        {
            foreach (Entity entity in m_Entities) entity.Space = null;
            m_Entities.Clear();
            m_Meshes.Clear();
            m_Updateables.Clear();
            Solver.SolverUpdateables.Clear();
        }

        private static bool InBroadPhase(BroadPhaseEntry entry)
        {
            return entry.CollisionRules.Personal != CollisionRule.NoBroadPhase;
        }

        /// <summary>
        /// Pushes a sphere out of every mesh triangle it sinks into and drops its velocity into it.
        /// </summary>
        private void RestOnMeshes(Entity entity)
        {
            foreach (StaticMesh mesh in m_Meshes)
            {
                for (int i = 0; i + 2 < mesh.Indices.Length; i += 3)
                {
                    Vector3 a = mesh.Vertices[mesh.Indices[i]], b = mesh.Vertices[mesh.Indices[i + 1]], c = mesh.Vertices[mesh.Indices[i + 2]];
                    Vector3 closest = Toolbox.ClosestPointOnTriangle(entity.Position, a, b, c);
                    Vector3 offset = entity.Position - closest;
                    float distance = offset.Length();
                    if (distance >= entity.Radius) continue;

                    Vector3 normal = distance > Toolbox.Epsilon ? offset / distance : Vector3.Normalize(Vector3.Cross(b - a, c - a));
                    entity.Position += normal * (entity.Radius - distance);
                    float into = Vector3.Dot(entity.LinearVelocity, normal);
                    if (into < 0) entity.LinearVelocity -= normal * into;
                }
            }
        }
    }

    public static class Toolbox
    {
        public const float Epsilon = 1e-7f;

        public static bool GetSegmentPlaneIntersection(Vector3 a, Vector3 b, Plane p, out Vector3 q)
        {
            float da = p.DotCoordinate(a), db = p.DotCoordinate(b);
            q = Vector3.Zero;
            if (da * db > 0 || da == db) return false;
            q = a + (b - a) * (da / (da - db));
            return true;
        }

        public static bool FindRayTriangleIntersection(ref Ray ray, float maximumLength, TriangleSidedness sidedness,
            ref Vector3 a, ref Vector3 b, ref Vector3 c, out RayHit hit)
        {
            hit = new RayHit();
            Vector3 ab = b - a, ac = c - a;
            Vector3 normal = Vector3.Cross(ab, ac);
            float facing = Vector3.Dot(ray.Direction, normal);
            if (Math.Abs(facing) < Epsilon ||
                (sidedness == TriangleSidedness.Clockwise && facing > 0) ||
                (sidedness == TriangleSidedness.Counterclockwise && facing < 0))
                return false;

            float t = Vector3.Dot(a - ray.Position, normal) / facing;
            if (t < 0 || t > maximumLength) return false;

            Vector3 point = ray.Position + ray.Direction * t;
            if (!IsInside(point, a, b, c, normal)) return false;

            hit.Location = point;
            hit.Normal = Vector3.Normalize(normal);
            hit.T = t;
            return true;
        }

        internal static Vector3 ClosestPointOnTriangle(Vector3 p, Vector3 a, Vector3 b, Vector3 c)
        {
            Vector3 normal = Vector3.Cross(b - a, c - a);
            Vector3 projected = p - normal * (Vector3.Dot(p - a, normal) / normal.LengthSquared());
            if (IsInside(projected, a, b, c, normal)) return projected;

            Vector3 best = ClosestPointOnSegment(p, a, b);
            foreach (Vector3 candidate in new[] { ClosestPointOnSegment(p, b, c), ClosestPointOnSegment(p, c, a) })
            {
                if (Vector3.DistanceSquared(p, candidate) < Vector3.DistanceSquared(p, best)) best = candidate;
            }
            return best;
        }

        /// <summary>
        /// A point in the triangle's plane is inside when it lies on the inner side of all three edges.
        /// </summary>
        private static bool IsInside(Vector3 point, Vector3 a, Vector3 b, Vector3 c, Vector3 normal)
        {
            return Vector3.Dot(Vector3.Cross(b - a, point - a), normal) >= 0 &&
                   Vector3.Dot(Vector3.Cross(c - b, point - b), normal) >= 0 &&
                   Vector3.Dot(Vector3.Cross(a - c, point - c), normal) >= 0;
        }

        private static Vector3 ClosestPointOnSegment(Vector3 p, Vector3 a, Vector3 b)
        {
            Vector3 ab = b - a;
            float t = MathHelper.Clamp(Vector3.Dot(p - a, ab) / Math.Max(ab.LengthSquared(), Epsilon), 0, 1);
            return a + ab * t;
        }
    }
}

/*
 * Wraps a physics entity as a component. Dispose clears the entity's tag, removes it from its
 * space and drops the reference, so a second Dispose finds Entity null and does nothing.
 */
using BEPUphysics.Entities;
using System;
using System.Collections.Generic;

namespace TalneTix.GameFramework
{
    public class EntityComponent : FrameworkComponent, IDisposable
    {
        public Entity Entity;

        public EntityComponent()
        {
        }

        public EntityComponent(Entity entity)
        {
            Entity = entity;
        }

        public void Dispose()
        {
            if (Entity != null && Entity.Tag != null)
            {
                Entity.Tag = null;
            }

            if (Entity != null && Entity.Space != null)
            {
                Entity.Space.Remove(Entity);
            }

            Entity = null;
        }
    }
}

// Stand-in for the game's API (entities), written from the mods' calls.
using System;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Common.Entities
{
    public enum EnumDespawnReason { Death, Combusted, OutOfRange, PickedUp, Unload, Disconnect, Expire, Removed }

    public partial class EntityPos
    {
        public double X, Y, Z;
        public float Yaw;
        public Vec3d Motion = new Vec3d();

        public EntityPos() { }
        public EntityPos(double x, double y, double z) { X = x; Y = y; Z = z; }
        public Vec3d XYZ => new Vec3d(X, Y, Z);
        public BlockPos AsBlockPos => XYZ.AsBlockPos;
        public EntityPos SetPos(double x, double y, double z) { X = x; Y = y; Z = z; return this; }
        public EntityPos SetPos(Vec3d pos) => SetPos(pos.X, pos.Y, pos.Z);
        public EntityPos SetPos(EntityPos pos) => SetPos(pos.X, pos.Y, pos.Z);
        /// <summary>
        /// Copies only position, yaw and a clone of Motion.
        /// </summary>
        public EntityPos SetFrom(EntityPos pos) { SetPos(pos); Yaw = pos.Yaw; Motion = pos.Motion.Clone(); return this; }
        public EntityPos Add(double dx, double dy, double dz) { X += dx; Y += dy; Z += dz; return this; }
        public EntityPos Copy() => new EntityPos().SetFrom(this);
        public double DistanceTo(Vec3d pos) => XYZ.DistanceTo(pos);
        public double DistanceTo(EntityPos pos) => XYZ.DistanceTo(pos.XYZ);
    }

    public partial class EntityProperties
    {
        public AssetLocation Code;
        public string Class;
        public JsonObject Attributes = new JsonObject(null);
        public Dictionary<string, string> Variant = new Dictionary<string, string>();
        /// <summary>The behaviours' JSON, each with its "code"</summary>
        public List<JsonObject> Behaviors = new List<JsonObject>();
    }

    public abstract partial class EntityBehavior
    {
        public Entity entity;
        public EntityBehavior(Entity entity) { this.entity = entity; }
        public virtual void Initialize(EntityProperties properties, JsonObject attributes) { }
        public virtual void OnGameTick(float deltaTime) { }
        public virtual void OnEntityDeath(DamageSource damageSourceForDeath) { }
        public abstract string PropertyName();
    }

    public partial class Entity
    {
        public long EntityId;
        public AssetLocation Code;
        public EntityProperties Properties;
        public IWorldAccessor World;
        public ICoreAPI Api;
        public EntityPos Pos = new EntityPos();
        public EntityPos ServerPos = new EntityPos();
        public SyncedTreeAttribute WatchedAttributes = new SyncedTreeAttribute();
        public TreeAttribute Attributes = new TreeAttribute();
        public bool Alive = true;
        public bool Swimming;
        public float CollisionWidth = 0.5f, CollisionHeight = 0.5f;
        public List<EntityBehavior> Behaviors = new List<EntityBehavior>();

        public virtual bool ApplyGravity => true;
        public virtual float MaterialDensity => 3000;
        public virtual double SwimmingOffsetY => 0.5;
        public virtual bool CanCollect(Entity byEntity) => false;
        public virtual bool ShouldReceiveDamage(DamageSource damageSource, float damage) => true;
        public void SetCollisionBox(float length, float height) { CollisionWidth = length; CollisionHeight = height; }

        public virtual void Initialize(EntityProperties properties, ICoreAPI api, long InChunkIndex3d)
        {
            Properties = properties;
            Code = properties?.Code ?? Code;
            Api = api;
            World = api.World;
            if (properties == null) return;
            foreach (var json in properties.Behaviors)
            {
                var type = (api.ClassRegistry as Vintagestory.Common.ClassRegistry).EntityBehaviorClasses[json["code"].AsString()];
                var behavior = (EntityBehavior)Activator.CreateInstance(type, this);
                behavior.Initialize(properties, json);
                Behaviors.Add(behavior);
            }
        }

        public virtual void OnGameTick(float dt)
        {
            foreach (var b in Behaviors.ToArray()) b.OnGameTick(dt);
        }

        public virtual void Die(EnumDespawnReason reason = EnumDespawnReason.Death, DamageSource damageSourceForDeath = null)
        {
            if (!Alive) return;
            Alive = false;
            if (reason == EnumDespawnReason.Death) foreach (var b in Behaviors) b.OnEntityDeath(damageSourceForDeath);
            (World as Vintagestory.Common.GameWorld)?.Game.DespawnEntity(this);
        }

        public T GetBehavior<T>() where T : EntityBehavior => Behaviors.OfType<T>().FirstOrDefault();
        public string FirstCodePart(int posFromLeft = 0) { var p = Code.Path.Split('-'); return posFromLeft < p.Length ? p[posFromLeft] : null; }
        public bool WildCardMatch(AssetLocation wildCard) => Code != null && Code.WildCardMatch(wildCard);
    }

    /// <summary>An item stack lying in the world</summary>
    public partial class EntityItem : Entity
    {
        public ItemStack Itemstack;
    }
}

namespace Vintagestory.API.Common
{
    public partial class DamageSource
    {
        public Entity SourceEntity;
        public Entity CauseEntity;
    }

    public partial class EntityControls
    {
        public bool Sneak;
    }

    public partial class EntityAgent : Entity
    {
        public EntityControls Controls = new EntityControls();
        public float BodyYaw;

        public virtual bool TryGiveItemStack(ItemStack itemstack) => false;

        public override void Die(EnumDespawnReason reason = EnumDespawnReason.Death, DamageSource damageSourceForDeath = null)
        {
            base.Die(reason, damageSourceForDeath);
        }
    }

    public partial class EntityPlayer : EntityAgent
    {
        public string PlayerUID;
        public IPlayer Player => World?.PlayerByUid(PlayerUID);
        /// <summary>
        /// The eye is a fixed 1.6 above the feet, where the game uses the entity's eye height.
        /// </summary>
        public Vec3d CameraPos => Pos.XYZ.Add(0, 1.6, 0);

        public override bool TryGiveItemStack(ItemStack itemstack) => Player.InventoryManager.TryGiveItemstack(itemstack, true);
    }
}

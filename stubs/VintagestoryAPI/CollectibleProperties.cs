// Stand-in for the game's API (wear, grinding, string arrays), written from the mods' calls.
using Vintagestory.API.Common.Entities;

namespace Vintagestory.API.Common
{
    public partial class GrindingProperties { }

    public abstract partial class CollectibleObject
    {
        public GrindingProperties GrindingProps;

        /// <summary>Wears the stack's "durability" attribute by amount; at 0 the stack is gone</summary>
        public virtual void DamageItem(IWorldAccessor world, Entity byEntity, ItemSlot itemslot, int amount = 1)
        {
            var stack = itemslot.Itemstack;
            int left = stack.Attributes.GetInt("durability", GetMaxDurability(stack)) - amount;
            stack.Attributes.SetInt("durability", left);
            if (left <= 0) itemslot.Itemstack = null;
            itemslot.MarkDirty();
        }
    }
}

namespace Vintagestory.API.Datastructures
{
    public partial class StringArrayAttribute : IAttribute
    {
        public string[] value;
        public StringArrayAttribute(string[] value) { this.value = value; }
        public object GetValue() => value;
        public IAttribute Clone() => new StringArrayAttribute((string[])value.Clone());
    }
}

/*
 * Entity type with no behavior of its own beyond the base entity.
 */
using Vintagestory.API.Common.Entities;

public class EntityLeviathanHead : Entity
{
}

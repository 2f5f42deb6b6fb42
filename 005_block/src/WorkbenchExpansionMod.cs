/*
 * Registers the extended workbench block class and its block entity class by name, on both sides.
 */
using Vintagestory.API.Common;
using workbenchexpansion.src.block;
using workbenchexpansion.src.blockentity;

namespace workbenchexpansion.src
{
    public class WorkbenchExpansionMod : ModSystem
    {
        public const string MOD_ID = "workbenchexpansion";

        public override void Start(ICoreAPI api)
        {
            api.RegisterBlockClass("WorkbenchExtended", typeof(WorkbenchExtended));
            api.RegisterBlockEntityClass("BeWorkbenchExtended", typeof(BeWorkbenchExtended));
        }
    }
}

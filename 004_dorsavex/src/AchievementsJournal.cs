/*
 * Client dialog listing the achievements under each mod category: a heading per category, then,
 * for each achievement with that mod id, an icon slot and a line with its name, whether the player
 * has it, and the description for that state. The layout is built when the dialog opens, so it
 * shows progress at that moment.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Config;

namespace Achievements
{
  public class AchievementsJournal : GuiDialog
  {
    public override string ToggleKeyCombinationCode => "ach-journal";

    public AchievementsJournal(ICoreClientAPI capi) : base(capi)
    {
    }

    public override void OnGuiOpened()
    {
      double y = 30;
      SingleComposer = capi.Gui.CreateCompo("achievementsjournal", ElementStdBounds.AutosizedMainDialog)
        .AddShadedDialogBG(ElementBounds.Fill)
        .AddDialogTitleBar(Lang.Get("dorsavex:ach-journal"), () => TryClose())
        .BeginChildElements();
      foreach (string modId in Achievements.GetModCategories())
      {
        SingleComposer.AddStaticText(modId, CairoFont.WhiteSmallText(), ElementBounds.Fixed(0, y, 450, 25));
        // Bounds are absolute, so y advances by hand: 30 after a heading and 45 per achievement
        // row.
        y += 30;
        foreach (Achievement a in Achievements.GetAllAchievements())
        {
          if (a.GetModID() != modId)
          {
            continue;
          }
          bool got = a.IsAchievementGot(capi.World.Player.Entity);
          string text = a.GetReadableName() + " (" + Lang.Get("dorsavex:journal-" + (got ? "got" : "notgot")) + "): " + a.GetDescription(got);
          SingleComposer.AddPassiveItemSlot(ElementBounds.Fixed(0, y, 40, 40), null, a.GetDummySlot(capi));
          SingleComposer.AddStaticText(text, CairoFont.WhiteSmallText(), ElementBounds.Fixed(50, y, 400, 40));
          y += 45;
        }
      }
      SingleComposer.EndChildElements().Compose();
    }
  }
}

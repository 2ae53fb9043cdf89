/*
 * Runs the main jobs end to end as scripted sessions. Loading writes the settings file, and
 * opening a station builds the window over the game's own panel. Crafting, upgrading and
 * dismantling are then checked against the inventory that follows. Assertions read the screen
 * snapshots, the log Output and the config at CfgPath.
 */
using System.IO;
using Xunit;

namespace Tests;

/// <summary>Load, open, craft, upgrade, dismantle, each as a player runs it in the host.</summary>
public class CraftingJobs
{
    [Fact]
    public void Load_binds_the_settings_patches_and_logs_and_off_leaves_the_games_panel()
    {
        // The version line in the log and Enabled = true written to the config show that the load
        // ran.
        var on = Run.Of("open workbench 1\nscreen");
        Assert.Contains("[Info   :CraftMenu] CraftMenu 0.1.27", on.Output);
        Assert.Contains("Enabled = true", File.ReadAllText(on.CfgPath));
        Assert.Contains("window:", on.Screen());
        // With Enabled false the game's own recipe list is on screen and no window line appears.
        var off = Run.Of("open workbench 1\nscreen", cfg: "[General]\nEnabled = false\n");
        Assert.Contains("/GUI/InventoryGui/root/Crafting/RecipeList/recipe#0/Text: \"Bronze\"", off.Screen());
        Assert.DoesNotContain("window:", off.Screen());
    }

    [Fact]
    public void Open_builds_the_window_over_a_few_frames_in_place_of_the_games_panel()
    {
        var run = Run.Of("open workbench 2\nscreen");
        Assert.Contains("window built in 6 frames", run.Output);
        string screen = run.Screen();
        // Each label must appear in the one screen, covering the header, all three tabs, the first
        // card and the total row.
        foreach (string line in new[] { "header/title: \"CRAFTING\"", "header/station/icon [workbench]", "header/station/name: \"Workbench\"",
                     "header/station/level: \"Level 2\"", "tabs/tab 0/text: \"Craft\"", "tabs/tab 1/text: \"Upgrade\"", "tabs/tab 2/text: \"Dismantle\"",
                     "body/grid/viewport/content/card#0/name: \"Bronze\"", "body/total row/total: \"Recipes: 21\"" })
            Assert.Contains(line, screen);
        // The game's recipe list must be gone while the window is up.
        Assert.DoesNotContain("/GUI/InventoryGui/root/Crafting/RecipeList", screen);
    }

    [Fact]
    public void Craft_makes_the_amount_typed_on_the_card_taking_the_resources()
    {
        var run = Run.Of(@"open workbench 1
type toolbar/search arrow
enter
click body/grid/viewport/content/card#0
type body/card/amount/count 3
enter
screen
click body/card/craft
screen
wait 5
screen");
        // x60 is the typed 3 times the 20 arrows one craft makes, and 24 is 3 × 8 wood.
        Assert.Contains("body/card/name: \"Wood arrow x60\"", run.Screen(0));
        Assert.Contains("body/card/required/resource/amount: \"40/24\" (green)", run.Screen(0));
        // Screen(1) is taken right after the click, while the job is still running. The craft's
        // results only show after the wait.
        Assert.Contains("body/card/progress/text: \"Crafting... ×3\"", run.Screen(1));
        Assert.Contains("(2,0) ArrowWood x80 q1", run.Screen(2));
        // Wood x16 is the 40 held less the 24 taken, and the arrow stack of 80 includes the 60
        // made.
        Assert.Contains("(0,1) Wood x16 q1", run.Screen(2));
    }

    [Fact]
    public void Upgrade_tab_takes_a_held_item_one_quality_up()
    {
        // The first upgrade card is the equipped club going from quality 1 to 2. After four units
        // of waiting it is q2 and still equipped.
        var run = Run.Of("open workbench 2\nclick tabs/tab 1\nscreen\nclick body/card/craft\nwait 4\nscreen");
        Assert.Contains("body/grid/viewport/content/card#0/quality: \"1 » 2\"", run.Screen(0));
        Assert.Contains("body/card/quality: \"Quality: 1 » 2\"", run.Screen(0));
        Assert.Contains("body/card/craft/text: \"Upgrade\"", run.Screen(0));
        Assert.Contains("(0,0) Club q2 equipped", run.Screen(1));
        // Wood x37 shows that the upgrade took 3 of the 40 wood.
        Assert.Contains("(0,1) Wood x37 q1", run.Screen(1));
    }

    [Fact]
    public void Dismantle_gives_back_the_set_share_up_to_the_stack_and_its_setting_hides_the_tab()
    {
        // Typing 40 is more than the stack holds, so the count falls back to the stack's 10, and
        // the return reads +10.
        var run = Run.Of(@"open workbench 2
click tabs/tab 2
type body/card/amount/count 40
enter
screen
click body/card/craft
set Dismantle.Enabled false
screen");
        string card = run.Screen(0);
        Assert.Contains("body/card/name: \"Bronze\"", card);
        Assert.Contains("body/card/required header/title: \"RETURNED\"", card);
        Assert.Contains("body/card/amount/count/Text Area/Text: \"10\"", card);
        Assert.Contains("body/card/required/resource/amount: \"+10\" (green)", card);
        Assert.Contains("[Message] Dismantled: Bronze x10", run.Output);
        Assert.Contains("(4,2) Copper x14 q1", run.Screen(1));
        // Splitting on inventory: limits the check to the inventory listing, which must hold no
        // bronze once all ten are dismantled.
        Assert.DoesNotContain("Bronze x", run.Screen(1).Split("inventory:")[1]);
        Assert.DoesNotContain("tabs/tab 2", run.Screen(1));
        // With the setting off the dismantle tab vanishes, and the window returns to the craft
        // tab.
        Assert.Contains("body/card/craft/text: \"Craft\"", run.Screen(1));
    }
}

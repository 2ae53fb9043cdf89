/*
 * Checks the rules the card applies around a job: when the craft button is off, how the batch key
 * and a typed amount choose the count, how dismantling works out returns, how chest stock is
 * counted, how window size is clamped, and how text size steps. Each test runs a command script
 * through Run.Of, optionally with a config section passed as cfg or a host flag as the second
 * argument. It then reads the numbered screen snapshots, the Output log and the config file
 * written at CfgPath.
 */
using System.Linq;
using Xunit;

namespace Tests;

/// <summary>The rules the crafting jobs rest on: Craft.Can and the batch, Dismantle.Returns, Stock, Window.Fit and TextStep.</summary>
public class CraftRules
{
    /// <summary>Thirteen stacks of stone: the inventory's empty slots filled.</summary>
    private static readonly string Fill = string.Concat(Enumerable.Repeat("give Stone 50\n", 13));

    [Fact]
    public void Craft_refuses_without_the_stations_level_without_resources_and_without_room()
    {
        // Screen(0) is the bronze sword at level 1. Screen(1) asks for nine clubs. The amount is
        // reset to 1 and the inventory filled before the final click.
        var run = Run.Of(@"open workbench 1
type toolbar/search bronze sword
enter
screen
type toolbar/search club
enter
type body/card/amount/count 9
enter
screen
type body/card/amount/count 1
enter
" + Fill + "click body/card/craft");
        // The button is off even though the first resource reads green, so the station level is
        // what refuses the bronze sword.
        Assert.Contains("body/card/craft (button, off)", run.Screen(0));
        Assert.Contains("body/card/required/resource#0/amount: \"10/8\" (green)", run.Screen(0));
        Assert.Contains("body/card/craft (button, off)", run.Screen(1));
        // 54 is nine clubs at six wood each, against the 40 held, so the count turns red and the
        // button goes off.
        Assert.Contains("body/card/required/resource/amount: \"40/54\" (red)", run.Screen(1));
        // The card was drawn before the inventory filled: the game's own check answers the click.
        Assert.Contains("[Message] Inventory full", run.Output);
        // A world that needs no workbench: a bench recipe by hand, though still not without its
        // resources, whose counts the no-map key leaves red.
        var world = Run.Of(@"global NoWorkbench
global NoMap
open
type toolbar/search flint knife
enter
screen
type toolbar/search staff
enter
screen");
        Assert.Contains("body/card/craft (button)", world.Screen(0));
        Assert.Contains("body/card/craft (button, off)", world.Screen(1));
        Assert.Contains("body/card/required/resource#0/amount: \"0/10\" (red)", world.Screen(1));
    }

    [Fact]
    public void Batch_key_crafts_the_games_batch_unless_an_amount_is_typed()
    {
        // The batch key stays held through the whole script, so the final craft still runs while
        // it is down.
        var run = Run.Of(@"open workbench 1
hold AltPlace
screen
type body/card/amount/count 2
enter
screen
type body/card/amount/count 1
enter
click body/card/craft
wait 5
screen");
        // ×5 is the batch with the key held: 5 clubs × 6 wood = 30, which 40 held covers.
        Assert.Contains("body/card/craft/text: \"Craft ×5\"", run.Screen(0));
        Assert.Contains("body/card/required/resource/amount: \"40/30\" (green)", run.Screen(0));
        Assert.Contains("body/card/craft/text: \"Craft ×2\"", run.Screen(1));
        // Wood x10 means 30 wood was taken, five clubs' worth. So an amount of 1 typed back in
        // leaves the batch in force, and the six club lines include whatever club was already
        // held.
        Assert.Contains("(0,1) Wood x10 q1", run.Screen(2));
        Assert.Equal(6, run.Screen(2).Split('\n').Count(l => l.Contains(" Club q1")));
    }

    [Fact]
    public void Dismantle_floors_each_share_over_every_quality_and_leaves_out_what_floors_to_nothing()
    {
        // ReturnPercent = 30 scales every return, and a second bronze sword at quality 2 is given
        // so the list has a higher-quality card to select.
        var run = Run.Of(@"open workbench 2
give SwordBronze 1 2
click tabs/tab 2
click toolbar/available
click body/grid/viewport/content/card#1
screen
click body/grid/viewport/content/card#5
screen
type toolbar/search arrow
type body/card/amount/count 10
enter
screen", cfg: "[Dismantle]\nReturnPercent = 30\n");
        Assert.Contains("body/grid/viewport/content/card#5/quality: \"2\"", run.Screen(0));
        // No card#6: the available list ends at card#5, the quality-2 sword.
        Assert.DoesNotContain("card#6", run.Screen(0));
        // No Bronze card at all: at 30% its returns floor to nothing, so it drops out of the
        // available list.
        Assert.DoesNotMatch("content/card#\\d+/name: \"Bronze\"", run.Screen(0));
        Assert.Contains("body/card/required/resource/amount: \"+2\" (green)", run.Screen(0));
        // There is no second resource icon, because a share that floors to zero is left off the
        // card's list as well.
        Assert.DoesNotContain("resource#1/icon", run.Screen(0));
        Assert.Contains("body/card/required/resource/amount: \"+3\" (green)", run.Screen(1));
        // 8 Wood make 20 arrows: 2 a craft at 30%, so 10 arrows give 1.
        Assert.Contains("body/card/required/resource/amount: \"+1\" (green)", run.Screen(2));
    }

    [Fact]
    public void Dismantle_turned_off_falls_back_to_Upgrade_where_the_game_hides_its_craft_tab()
    {
        // Tab 2 is open when the setting turns off, so the window must move to another tab. At the
        // forge the craft tab is off, which leaves Upgrade, as the quality 1 » 2 card and its Tin
        // requirement show.
        var run = Run.Of("open forge 1\nclick tabs/tab 2\nset Dismantle.Enabled false\nscreen");
        Assert.Contains("tabs/tab 0 (button, off)", run.Screen());
        Assert.DoesNotContain("tabs/tab 2", run.Screen());
        Assert.Contains("body/card/quality: \"Quality: 1 » 2\"", run.Screen());
        Assert.Contains("body/card/required/resource/name: \"Tin\"", run.Screen());
    }

    [Fact]
    public void Dismantle_drops_what_has_no_room_in_front_of_the_player()
    {
        // Copper 46 and Fill leave no slot for the returned copper, so it has to land on the
        // ground. Bronze x9 shows that one bronze of the stack of ten was taken.
        var run = Run.Of("open workbench 2\ngive Copper 46\n" + Fill + "click tabs/tab 2\nclick body/card/craft\nscreen");
        Assert.Contains("[Message] Dismantled: Bronze", run.Output);
        Assert.Contains("(6,1) Bronze x9 q1", run.Screen());
        Assert.Contains("on the ground: Copper q1", run.Screen());
    }

    [Fact]
    public void Stock_counts_the_chests_beside_the_inventory_even_where_it_holds_none()
    {
        // With the chests flag the first resource counts 20 although the inventory holds none. The
        // same script without the flag reads 0 and red.
        var run = Run.Of("open workbench 3\ntype toolbar/search embers\nscreen", "--chests FineWood:20");
        Assert.Contains("body/card/required/resource#0/amount: \"20/10\" (green)", run.Screen());
        var without = Run.Of("open workbench 3\ntype toolbar/search embers\nscreen");
        Assert.Contains("body/card/required/resource#0/amount: \"0/10\" (red)", without.Screen());
    }

    [Fact]
    public void Fit_holds_the_size_between_the_smallest_usable_and_the_screen()
    {
        // The edges are named by direction: -1 0 is left, 1 0 is right, 0 -1 is top, 0 1 is
        // bottom, each followed by how far it is dragged.
        var run = Run.Of(@"open workbench 1
drag edge -1 0 -3000 0
screen
drag edge 1 0 -3000 0
drag edge 0 -1 0 1000
screen
drag edge 0 1 0 1000
screen");
        Assert.Contains("window: x 0..1900", run.Screen(0));
        // Dragging the right edge 3000 left stops at the smallest width, 640 (780 − 140). The top
        // edge pushed 1000 down stops at a height of 660 (840 − 180).
        Assert.Contains("window: x 140..780, y 180..840", run.Screen(1));
        Assert.Contains("window: x 140..780, y 10..1036", run.Screen(2));
        // The config keeps the last sizes: Width 640 is 780 − 140 and Height 1026 is 1036 − 10.
        Assert.Contains("Width = 640", System.IO.File.ReadAllText(run.CfgPath));
        Assert.Contains("Height = 1026", System.IO.File.ReadAllText(run.CfgPath));
        Assert.Contains("Raise = 196", System.IO.File.ReadAllText(run.CfgPath));
    }

    [Fact]
    public void Text_size_steps_stop_at_either_end()
    {
        // Six steps up overshoot the top, so the reading stops at 150%. From 80 a step smaller
        // stays at 80, the bottom.
        string larger = string.Concat(Enumerable.Repeat("click body/total row/text larger\n", 6));
        var run = Run.Of("open workbench 1\n" + larger + "screen\nset Window.TextSize 80\nclick body/total row/text smaller\nscreen");
        Assert.Contains("body/total row/text size: \"150%\"", run.Screen(0));
        Assert.Contains("body/total row/text size: \"80%\"", run.Screen(1));
    }
}

/*
 * Each test drives one scripted session through Run.Of, where each newline-separated command acts
 * on the crafting window and each screen command adds a snapshot that Screen(i) returns in order.
 * The assertions match text in those snapshots and in the logged Output. The tests cover the
 * card's portrait, the game's variant dialog, the repair button, whether the search field keeps
 * the keyboard, and what closing the window resets.
 */
using Xunit;

namespace Tests;

/// <summary>The card's picture and style, repair, typing, closing.</summary>
public class CardJobs
{
    [Fact]
    public void Preview_shows_the_model_picture_else_the_icon_and_its_tick_hides_it()
    {
        // The three screens are, in order: the opening portrait, the portrait after the 3d click,
        // and the card after the preview tick.
        var run = Run.Of("open workbench 1\nscreen\nclick body/card/portrait/3d\nscreen\nclick body/card/preview\nscreen");
        Assert.Contains("body/card/portrait/model [CraftMenu preview]", run.Screen(0));
        Assert.DoesNotContain("body/card/portrait/icon", run.Screen(0));
        Assert.Contains("body/card/portrait/icon [Club]", run.Screen(1));
        Assert.DoesNotContain("body/card/portrait/model", run.Screen(1));
        Assert.DoesNotContain("body/card/portrait", run.Screen(2));
    }

    [Fact]
    public void Style_picked_in_the_games_dialog_shows_on_the_card_and_goes_into_the_craft()
    {
        // Screen(0) is taken while the variant dialog is still open. Screen(1) comes after the
        // pick, the craft and three units of waiting, so it holds both the card's new icon and the
        // crafted item.
        var run = Run.Of(@"open workbench 1
type toolbar/search shield
enter
click body/card/portrait/3d
click body/card/portrait/variant
screen
click /GUI/VariantDialog/variant 2
click body/card/craft
wait 3
screen");
        Assert.Contains("/GUI/VariantDialog/variant 1 [ShieldWood red]", run.Screen(0));
        Assert.Contains("body/card/portrait/icon [ShieldWood blue]", run.Screen(1));
        // The crafted shield carries quality 1 and the variant 2 picked in the dialog, not the
        // variant the card showed first.
        Assert.Contains("ShieldWood q1 v2", run.Screen(1));
    }

    [Fact]
    public void Repair_mends_one_item_a_click_and_is_off_when_nothing_needs_it()
    {
        // The last screen follows a close and an open with no station named, so the repair button
        // must be absent, not just off.
        var run = Run.Of("open workbench 1\nscreen\nclick repair\nscreen\nclose\nopen\nscreen");
        Assert.Contains("repair (button) \"Repair an item (one a click)\"", run.Screen(0));
        Assert.Contains("[Message] Repaired: Leather helmet", run.Output);
        Assert.Contains("repair (button, off)", run.Screen(1));
        // The trailing newline makes this an exact line match, so a helmet line with anything
        // after q1 would fail it.
        Assert.Contains("(2,2) HelmetLeather q1\n", run.Screen(1));
        Assert.DoesNotContain("repair (button", run.Screen(2));
    }

    [Fact]
    public void Typing_into_the_search_field_does_not_also_act_in_the_game()
    {
        // The Inventory key pressed while the search field has focus must leave the window open.
        // Only after enter ends the typing does the same key close it.
        var run = Run.Of("open workbench 1\ntype toolbar/search x\nkey Inventory\nscreen\nenter\nkey Inventory\nscreen");
        Assert.Contains("window:", run.Screen(0));
        Assert.Contains("(the inventory is closed)", run.Screen(1));
    }

    [Fact]
    public void Close_clears_the_sort_popup_and_the_preview()
    {
        var run = Run.Of("open workbench 1\nclick toolbar/sort\nclick /CraftMenu preview/camera\nscreen\nclose\nclick /CraftMenu preview/camera\nopen workbench 1\nscreen");
        Assert.Contains("sort popup/sort 0 (button)", run.Screen(0));
        // The camera click before close succeeds; only the one after close fails, so exactly one
        // failure line is expected.
        Assert.Single(System.Text.RegularExpressions.Regex.Matches(run.Output, "cannot: no part /CraftMenu preview/camera"));
        Assert.DoesNotContain("sort popup", run.Screen(1));
        Assert.Contains("body/card/portrait/model [CraftMenu preview]", run.Screen(1));
    }
}

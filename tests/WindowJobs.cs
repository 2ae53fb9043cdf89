/*
 * Covers how the window sits on screen and reacts to outside changes: resizing by its edges, the
 * card divider and the settings drawer, with double-click resets. It also covers the strip below
 * the window, language switches, live setting edits, the two looks, chests counted through
 * AzuCraftyBoxes, the VNEI tab and the UiLook hook. Each test runs a Run.Of script, adding host
 * flags such as --chests, --vnei or --look, and checks coordinates, labels and the log.
 */
using System.Linq;
using System.IO;
using Xunit;

namespace Tests;

/// <summary>Resizing, the strip, language, live settings, the look, chests, VNEI, UiLook.</summary>
public class WindowJobs
{
    [Fact]
    public void Resize_by_the_edges_the_border_and_the_drawer_and_back_by_double_clicks()
    {
        // Dragging the left edge 100 outward widens the window by 100, split evenly around its
        // centre: 140..780 becomes 90..830.
        var run = Run.Of(@"open workbench 1
screen
drag edge -1 0 -100 0
screen
drag body/divider -60 0
doubleclick edge 1 1
screen
drawer Window.Width 900
screen
drawer Window.Width default
screen");
        Assert.Contains("window: x 140..780, y 64..840", run.Screen(0));
        Assert.Contains("window: x 90..830, y 64..840", run.Screen(1));
        // The double click on the corner edge returns the size to 140..780, while the divider's
        // drag is kept as CardWidth in the config.
        Assert.Contains("window: x 140..780", run.Screen(2));
        Assert.Contains("CardWidth = 342", File.ReadAllText(run.CfgPath));
        // Width 900 from the drawer keeps the same centre of 460: 10..910.
        Assert.Contains("window: x 10..910", run.Screen(3));
        Assert.Contains("window: x 140..780", run.Screen(4));
        // Choosing default writes Width = 0, and the window goes back to 640 wide.
        Assert.Contains("Width = 0", File.ReadAllText(run.CfgPath));
    }

    [Fact]
    public void Strip_is_centred_and_as_wide_and_a_raised_window_folds_it_into_a_bar()
    {
        var run = Run.Of("open workbench 1\nscreen\ndrag edge 0 1 0 200\nscreen\nclick strip bar/arrow\nscreen");
        // The strip takes the window's x range and sits below it, starting at 870 under a window
        // that ends at 840.
        Assert.Contains("window: x 140..780, y 64..840\nstrip: x 140..780, y 870..1040", run.Screen(0));
        Assert.Contains("strip: hidden", run.Screen(1));
        Assert.Contains("strip bar/name: \"Ragnhild\"", run.Screen(1));
        Assert.Contains("strip: x 140..780, y 870..1040", run.Screen(2));
        // The arrow restores the strip, and the window moves up to y 60..838 to make room for it.
        Assert.Contains("window: x 140..780, y 60..838", run.Screen(2));
    }

    [Fact]
    public void Language_rewrites_every_label_when_the_game_changes_it()
    {
        var run = Run.Of("open workbench 2\nlanguage Russian\nscreen");
        foreach (string line in new[] { "header/title: \"РЕМЕСЛО\"", "header/station/name: \"Верстак\"", "header/station/level: \"Уровень 2\"",
                     "tabs/tab 0/text: \"Создать\"", "toolbar/sort/text: \"По умолчанию\"", "body/total row/total: \"Всего рецептов: 21\"",
                     "body/card/name: \"Бронза\"", "body/card/required header/title: \"ТРЕБУЕТСЯ\"", "category armor (button) \"Броня (4)\"" })
            Assert.Contains(line, run.Screen());
    }

    [Fact]
    public void Settings_change_the_window_live()
    {
        // Width 800 centred on 460 gives 60..860, applied without reopening.
        var run = Run.Of("open workbench 1\nset Grid.Columns 6\nset Filter.Sort 1\nset Filter.CategoriesInRow 4\nscreen\nset Window.Width 800\nscreen");
        Assert.Contains("body/total row/columns: \"6\"", run.Screen(0));
        Assert.Contains("toolbar/sort/text: \"By name\"", run.Screen(0));
        Assert.Contains("categories (scroll 0.00 of 1377)", run.Screen(0));
        Assert.Contains("window: x 60..860", run.Screen(1));
    }

    [Fact]
    public void Look_0_cuts_the_bundled_sketch_and_1_takes_the_games_panels()
    {
        // Look = 0 cuts 49 sprites from the bundled sheet and never reports the game look. The
        // default run does report it, with 21 pieces.
        var sketch = Run.Of("open workbench 1", cfg: "[General]\nLook = 0\n");
        Assert.Contains("skin: 49 sprites from the DLL", sketch.Output);
        Assert.DoesNotContain("game look", sketch.Output);
        Assert.Contains("game look: 21 pieces", Run.Of("open workbench 1").Output);
    }

    [Fact]
    public void Chests_of_AzuCraftyBoxes_count_in_the_requirements_and_give_their_share_to_a_craft()
    {
        var run = Run.Of(@"open workbench 1
type toolbar/search stone axe
enter
type body/card/amount/count 6
enter
screen
click body/card/craft
wait 10
screen", "--chests Stone:10");
        Assert.Contains("stock: AzuCraftyBoxes' chests counted in the resources", run.Output);
        // 30 is 20 stone held plus 10 in chests, against 6 axes × 4 stone = 24.
        Assert.Contains("body/card/required/resource#1/amount: \"30/24\" (green)", run.Screen(0));
        Assert.Contains("body/card/craft (button)", run.Screen(0));
        Assert.Equal(6, run.Screen(1).Split('\n').Count(l => l.Contains(" AxeStone q1")));
        Assert.DoesNotContain(" Stone x", run.Screen(1));
        // The craft emptied the inventory's stone first and took the rest from the chests: 30 − 24
        // leaves the 6 shown, now red.
        Assert.Contains("body/card/required/resource#1/amount: \"6/24\" (red)", run.Screen(1));
    }

    [Fact]
    public void Vnei_browser_in_its_tab_under_our_categories_sorted_and_opened_from_the_card()
    {
        // Next moves the VNEI sort to By name, and the tools category keeps four cells. The card's
        // vnei button then opens that recipe's page, here the Hammer.
        var run = Run.Of(@"open workbench 1
click tabs/tab 3
click vnei bar/ours
click vnei bar/next
click categories/viewport/content/category tools
screen
click tabs/tab 0
click body/card/vnei
screen", "--vnei");
        Assert.Contains("tabs/tab 3/text: \"VNEI\"", run.Screen(0));
        Assert.Contains("vnei bar/sort: \"By name\"", run.Screen(0));
        Assert.Contains("vnei/VNEI/root/cells/cell 0/name: \"Bronze pickaxe\"", run.Screen(0));
        Assert.Contains("vnei/VNEI/root/cells/cell 3/name: \"Torch\"", run.Screen(0));
        Assert.DoesNotContain("cell 4/name", run.Screen(0));
        Assert.Contains("vnei/VNEI/root/page/title: \"Hammer\"", run.Screen(1));
        Assert.Contains("vnei/VNEI/root/page/crafted from: \"Wood x3, Stone x2\"", run.Screen(1));
    }

    [Fact]
    public void UiLook_is_handed_the_window_and_tints_the_title()
    {
        // The --look flag is the run where the created window is handed out and the title tint
        // appears.
        var run = Run.Of("open workbench 1\nscreen", "--look");
        Assert.Contains("[look] window created: CraftMenu", run.Output);
        Assert.Contains("header/title: \"CRAFTING\" (red)", run.Screen());
    }
}
